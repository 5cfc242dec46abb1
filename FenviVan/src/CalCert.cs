using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace FenviVan
{
    /// <summary>
    /// The calibration certificate of one calibration: the Cal Pass rows of one timestamp of one
    /// detector log.
    /// </summary>
    [Serializable]
    public class CalCert
    {
        public string serial = "";
        public string type = "";
        public string date = "";
        public List<KeyValuePair<string, string>> gasList = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The certificate's entry in the selector: serial and date; "" when it has no gas.
        /// </summary>
        public string BuildCalCertSelString()
        {
            return (gasList.Count > 0) ? serial + "  " + date : "";
        }

        /// <summary>
        /// The certificate as text lines: the title first, the "prepared by" line last.
        /// </summary>
        public List<string> TextLines(string preparedBy)
        {
            var lines = new List<string> { "Calibration Certificate", "Detector: " + serial + " (" + type + ")", "Calibrated: " + date };
            foreach (var gas in gasList)
            {
                lines.Add(gas.Key + ": " + gas.Value);
            }
            lines.Add(preparedBy != "" ? "Prepared by: " + preparedBy : "Prepared by: no name given.");
            return lines;
        }

        public string buildHtmlCalCert(string preparedBy)
        {
            var lines = TextLines(preparedBy);
            var html = new StringBuilder("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>" + lines[0] + "</title></head><body>\r\n");
            html.Append("<h1>" + lines[0] + "</h1>\r\n");
            for (int i = 1; i < lines.Count; i++)
            {
                html.Append("<p>" + WebUtility.HtmlEncode(lines[i]) + "</p>\r\n");
            }
            return html.Append("</body></html>\r\n").ToString();
        }
    }

    /// <summary>
    /// The certificates of one parse, saved as a binary file.
    /// </summary>
    [Serializable]
    public class CalCertList
    {
        public List<CalCert> calCertList = new List<CalCert>();

        public int IndexOfCalCertSelString(string s)
        {
            return calCertList.FindIndex(c => c.BuildCalCertSelString() == s);
        }

        public bool save(string path)
        {
            try
            {
                using (var file = File.Create(path))
                {
                    new BinaryFormatter().Serialize(file, this);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: could not save " + path + ": " + e.Message);
                return false;
            }
        }
    }
}
