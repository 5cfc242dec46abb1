using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LogParser;

namespace FenviVan.Logs
{
    /// <summary>
    /// The detector inventory: a CSV file with one row per detector ever docked (serial, type,
    /// last docked, last result, dock serial), updated from dock logs.
    /// </summary>
    public class Inventory
    {
        private const string HeaderLine = "Serial,Type,Last docked,Last result,Dock serial";
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly List<string[]> rows = new List<string[]>();

        public Inventory(string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(file))
            {
                var fields = line.Split(',');
                if (fields.Length >= 5 && line != HeaderLine)
                {
                    rows.Add(fields.Take(5).ToArray());
                }
            }
        }

        /// <summary>
        /// Adds or updates the row of each detector in the dock log; an older entry than the
        /// row's last docked date leaves it as it is.
        /// </summary>
        public void ParseTsSgcLogFile(string dockLog)
        {
            var log = LogFile.Read(dockLog);
            var dock = log.HeaderValue("Serial");
            foreach (var entry in log.Rows)
            {
                var serial = entry["Detector"];
                if (serial == "")
                {
                    continue;
                }
                var row = new[] { serial, entry["Type"], entry.Date.ToString(DateFormat, CultureInfo.InvariantCulture), entry["Result"], dock };
                var i = rows.FindIndex(r => r[0] == serial);
                if (i < 0)
                {
                    rows.Add(row);
                }
                else if (string.CompareOrdinal(row[2], rows[i][2]) >= 0)
                {
                    rows[i] = row;
                }
            }
        }

        public void SaveToFile(string file)
        {
            File.WriteAllLines(file, new[] { HeaderLine }.Concat(rows.Select(r => string.Join(",", r))));
        }

        /// <summary>
        /// { serial, version } from a dock log's header; empty strings when absent.
        /// </summary>
        public static string[] DockSerialVersionFromFile(string path)
        {
            try
            {
                var log = LogFile.Read(path);
                return new[] { log.HeaderValue("Serial"), log.HeaderValue("Version") };
            }
            catch (Exception)
            {
                return new[] { "", "" };
            }
        }
    }
}
