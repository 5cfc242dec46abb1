using System;
using System.Collections.Generic;

namespace FenviVan
{
    // SKELETON (issue 5)
    [Serializable]
    public class CalCert
    {
        public List<KeyValuePair<string, string>> gasList = new List<KeyValuePair<string, string>>();
        public string BuildCalCertSelString() { return ""; }
        public string buildHtmlCalCert(string preparedBy) { throw new NotImplementedException(); }
    }

    [Serializable]
    public class CalCertList
    {
        public List<CalCert> calCertList = new List<CalCert>();
        public int IndexOfCalCertSelString(string s) { return -1; }
        public bool save(string path) { throw new NotImplementedException(); }
    }

    public class CalCertPrint
    {
        public void Print(CalCert cert, string preparedBy, bool preview) { throw new NotImplementedException(); }
    }
}
