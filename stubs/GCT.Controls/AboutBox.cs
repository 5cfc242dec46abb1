// Stand-in for the maker's GCT.Controls library (not available here): the About box that
// FenviVanForm.AboutButton_Click opens. It shows the assembly's title, version and description.
using System.Reflection;
using System.Windows.Forms;

namespace GCT.Controls.About
{
    public class AboutBox : Form
    {
        public AboutBox(Assembly assembly)
        {
            var title = assembly.GetCustomAttribute<AssemblyTitleAttribute>();
            var description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            Text = "About " + (title != null ? title.Title : assembly.GetName().Name);
            var label = new Label
            {
                Name = "aboutText",
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = Text.Substring(6) + "\r\nVersion " + assembly.GetName().Version + "\r\n\r\n" +
                       (description != null ? description.Description : "")
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new System.Drawing.Size(360, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
