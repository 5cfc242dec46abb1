using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FenviVan.Config
{
    // SKELETON (issue 3)
    public static class Config
    {
        public static void ConfigFileToGui(string file, List<Control> controls, List<CheckBox> enables, Dictionary<string, string> defaults) { throw new NotImplementedException(); }
        public static void GuiToConfigFile(string file, List<Control> controls, List<CheckBox> enables) { throw new NotImplementedException(); }
    }
}
