using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TS_SGC
{
    public static class FormUtils
    {
        /// <summary>
        /// The first control below parent (at any depth) with this name, else null.
        /// </summary>
        public static Control GetControlByName(Control parent, string name)
        {
            return parent.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>
        /// For each control, the sibling CheckBox named like the control less its last
        /// suffixLength characters, else null.
        /// </summary>
        public static List<CheckBox> GetControlEnables(List<Control> controls, int suffixLength)
        {
            var enables = new List<CheckBox>();
            foreach (var control in controls)
            {
                CheckBox enable = null;
                if (control.Parent != null && control.Name.Length > suffixLength)
                {
                    enable = control.Parent.Controls[control.Name.Substring(0, control.Name.Length - suffixLength)] as CheckBox;
                }
                enables.Add(enable);
            }
            return enables;
        }

        public static void DeleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }
    }
}
