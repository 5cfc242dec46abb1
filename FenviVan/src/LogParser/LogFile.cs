using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FenviVan;

namespace LogParser
{
    /// <summary>
    /// One row of a log: its date and its fields, looked up by the column names of the Date line.
    /// </summary>
    public class LogRow
    {
        public DateTime Date;
        public string[] Fields;
        internal Dictionary<string, int> columns;

        public string this[string column]
        {
            get
            {
                int i;
                return columns.TryGetValue(column, out i) && i < Fields.Length ? Fields[i] : "";
            }
        }
    }

    /// <summary>
    /// A log file: "Key,Value" header lines until the line starting "Date,", then one row a line.
    /// A row whose date does not parse, or that has fewer fields than the columns, is skipped.
    /// </summary>
    public class LogFile
    {
        public Dictionary<string, string> Header = new Dictionary<string, string>();
        public List<LogRow> Rows = new List<LogRow>();
        public int SkippedLines;

        public string HeaderValue(string key)
        {
            string value;
            return Header.TryGetValue(key, out value) ? value : "";
        }

        public static LogFile Read(string path)
        {
            return Read(path, epochTime.dateTimeFormat);
        }

        public static LogFile Read(string path, string dateFormat)
        {
            var log = new LogFile();
            Dictionary<string, int> columns = null;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line == "")
                {
                    continue;
                }
                var fields = line.Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    fields[i] = fields[i].Trim();
                }
                if (columns == null)
                {
                    if (fields[0] == "Date")
                    {
                        columns = new Dictionary<string, int>();
                        for (int i = 0; i < fields.Length; i++)
                        {
                            columns[fields[i]] = i;
                        }
                    }
                    else if (fields.Length >= 2)
                    {
                        log.Header[fields[0]] = fields[1];
                    }
                    continue;
                }
                DateTime date;
                if (fields.Length < columns.Count ||
                    !DateTime.TryParseExact(fields[0], dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date))
                {
                    log.SkippedLines++;
                    continue;
                }
                log.Rows.Add(new LogRow { Date = date, Fields = fields, columns = columns });
            }
            return log;
        }
    }
}
