using System;

namespace FenviVan.Logs
{
    // SKELETON (issue 3)
    public class Inventory
    {
        public Inventory(string file) { throw new NotImplementedException(); }
        public void ParseTsSgcLogFile(string dockLog) { throw new NotImplementedException(); }
        public void SaveToFile(string file) { throw new NotImplementedException(); }
        public static string[] DockSerialVersionFromFile(string path) { throw new NotImplementedException(); }
    }
}
