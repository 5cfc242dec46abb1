/*
 * Finds the detector logs in one folder, reads each with LogFile.Read, and from them writes one
 * HTML alert report and collects calibration certificates. DoWork is meant to be the DoWork
 * handler of a BackgroundWorker. logPath, alertLimits and CalCertList must be set before it runs,
 * because DoWork uses them without checks. All logs are judged by alertLimits.Alerts against the
 * same moment, taken once at the start. Certificates are appended to the shared CalCertList, not
 * put in place of its contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LogParser;

namespace FenviVan
{
    /// <summary>
    /// Parses the detector logs in logPath: writes logPath\Report.html with the alerts that
    /// alertLimits select, and adds a CalCert for each calibration to CalCertList.
    /// </summary>
    public class AutoParseWorker
    {
        public string reportPath;
        public string logPath;
        public AlertLimits alertLimits;
        public CalCertList CalCertList;

        /// <summary>
        /// Used both to parse the log dates in LogFile.Read and to format the certificate dates and
        /// the report's creation time.
        /// </summary>
        private readonly string dateFormat;
        // Detector logs only: S|M|P|D and 9 digits (ClipDock_.csv, TS*.csv, Inventory.csv... are skipped).
        private static readonly Regex detectorLog = new Regex(@"^[SMPD]\d{9}\.csv$");

        public AutoParseWorker(string dateFormat)
        {
            this.dateFormat = dateFormat;
        }

        /// <summary>
        /// Runs in the BackgroundWorker given as sender: reports progress per log and stops, with
        /// e.Cancel set and no report written, when cancellation is pending.
        /// </summary>
        public void DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            // The files are sorted by full path, which fixes the order of the report rows and of
            // the progress messages. When no name matches, the list is empty, the loop is skipped,
            // and the "no detector logs" body is chosen.
            var files = Directory.GetFiles(logPath).Where(f => detectorLog.IsMatch(Path.GetFileName(f))).OrderBy(f => f).ToList();
            var rows = new StringBuilder();
            DateTime now = DateTime.Now;
            for (int i = 0; i < files.Count; i++)
            {
                // Certificates added for the logs parsed before cancellation stay in CalCertList,
                // even though no report is written.
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (worker != null && worker.WorkerReportsProgress)
                {
                    // Progress is computed in integers before each log is parsed: with 4 files it
                    // reads 0, 25, 50, 75, and 100 comes only after the report is written. Count
                    // is at least 1 inside the loop, so the division is defined.
                    worker.ReportProgress(i * 100 / files.Count, "Parsing log " + (i + 1) + " of " + files.Count + ": " + Path.GetFileName(files[i]));
                }
                LogFile log = LogFile.Read(files[i], dateFormat);
                // The file name without ".csv" stands in as the serial when the header's Serial
                // value is the empty string.
                string serial = log.HeaderValue("Serial") != "" ? log.HeaderValue("Serial") : Path.GetFileNameWithoutExtension(files[i]);
                string type = log.HeaderValue("Type");
                if (log.SkippedLines > 0)
                {
                    Console.WriteLine("WARNING: " + files[i] + ": skipped " + log.SkippedLines + " malformed lines.");
                }
                foreach (string alert in alertLimits.Alerts(log, now))
                {
                    // Every cell is HTML-encoded, because serial, type and alert text all come
                    // from the log file's contents.
                    rows.Append("<tr><td>" + WebUtility.HtmlEncode(serial) + "</td><td>" + WebUtility.HtmlEncode(type) +
                        "</td><td>" + WebUtility.HtmlEncode(alert) + "</td></tr>\r\n");
                }
                // Rows that share one timestamp become one certificate with one gas/value pair per
                // row. For example, Cal Pass rows for H2S, CO and O2 at the same time give one
                // CalCert holding three gases.
                foreach (var cal in log.Rows.Where(r => r["Event"] == "Cal Pass").GroupBy(r => r.Date))
                {
                    var cert = new CalCert { serial = serial, type = type, date = cal.Key.ToString(dateFormat, CultureInfo.InvariantCulture) };
                    cert.gasList.AddRange(cal.Select(r => new KeyValuePair<string, string>(r["Gas"], r["Value"])));
                    CalCertList.calCertList.Add(cert);
                }
            }
            string body = (files.Count == 0) ? "<p>No detector logs found.</p>" :
                (rows.Length == 0) ? "<p>No alerts.</p>" :
                "<table border=\"1\"><tr><th>Detector</th><th>Type</th><th>Alert</th></tr>\r\n" + rows + "</table>";
            // Any earlier Report.html in logPath is overwritten. A cancelled run returns before
            // this point and leaves the old file untouched.
            File.WriteAllText(Path.Combine(logPath, "Report.html"), "<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>FenviVan Report</title></head><body>\r\n" +
                "<h1>FenviVan Report</h1>\r\n<p>Created " + now.ToString(dateFormat, CultureInfo.InvariantCulture) + ", " + files.Count + " detector logs.</p>\r\n" + body + "\r\n</body></html>\r\n");
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(100, "Report written.");
            }
        }
    }
}
