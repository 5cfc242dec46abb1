using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TS_SGC
{
    // SKELETON (issue 3)
    public static class FormUtils
    {
        public static Control GetControlByName(Control parent, string name) { throw new NotImplementedException(); }
        public static List<CheckBox> GetControlEnables(List<Control> controls, int suffixLength) { throw new NotImplementedException(); }
        public static void DeleteDirectory(string path) { throw new NotImplementedException(); }
    }
}
