using System;
using System.ComponentModel;

namespace FenviVan
{
    // SKELETON (issue 5)
    public class AutoParseWorker
    {
        public string reportPath;
        public string logPath;
        public AlertLimits alertLimits;
        public CalCertList CalCertList;

        public AutoParseWorker(string dateFormat) { }

        public void DoWork(object sender, DoWorkEventArgs e) { throw new NotImplementedException(); }
    }
}
