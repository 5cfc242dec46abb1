using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LogParser;

namespace FenviVan
{
    /// <summary>
    /// The report's alert rules, as set on the auto tab. Minimum alarm durations are in seconds;
    /// a day limit of 0 turns that check off.
    /// </summary>
    public class AlertLimits
    {
        public int eventPeriodHours, notBumpInDays, notCalInDays;
        public bool lastBumpFail, lastCalFail, Low, High, TWA, STEL;
        public int H2SLow, H2SHigh, H2STWA, H2SSTEL, COLow, COHigh, COTWA, COSTEL, O2Low, O2High, LELLow, LELHigh;

        static readonly string[] kinds = { "Low", "High", "TWA", "STEL" };

        /// <summary>
        /// The minimum duration of an alarm kind for a gas; 0 for a gas without one.
        /// </summary>
        public int MinDuration(string gas, string kind)
        {
            var field = GetType().GetField(gas.ToUpperInvariant() + kind);
            return (field != null) ? (int)field.GetValue(this) : 0;
        }

        /// <summary>
        /// The alerts of one detector log at the time now, one text per alert.
        /// </summary>
        public List<string> Alerts(LogFile log, DateTime now)
        {
            var alerts = new List<string>();
            bool[] enabled = { Low, High, TWA, STEL };
            foreach (LogRow row in log.Rows)
            {
                string ev = row["Event"];
                int k = ev.EndsWith(" Alarm") ? Array.IndexOf(kinds, ev.Substring(0, ev.Length - 6)) : -1;
                double duration;
                double.TryParse(row["Duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
                if (k >= 0 && enabled[k] && row.Date >= now.AddHours(-eventPeriodHours) &&
                    duration >= MinDuration(row["Gas"], kinds[k]))
                {
                    alerts.Add(string.Format("{0} {1} at {2}, {3} s", row["Gas"], ev, row.Fields[0], duration));
                }
            }
            CheckLast(log, "Bump", notBumpInDays, lastBumpFail, "bump tested", "bump test", now, alerts);
            CheckLast(log, "Cal", notCalInDays, lastCalFail, "calibrated", "calibration", now, alerts);
            return alerts;
        }

        /// <summary>
        /// Adds "not done within days" when the last test (pass or fail) is older, and "last failed"
        /// when a row of the last test's timestamp is a fail.
        /// </summary>
        static void CheckLast(LogFile log, string test, int days, bool checkFail, string done, string name, DateTime now, List<string> alerts)
        {
            var tests = log.Rows.Where(r => r["Event"] == test + " Pass" || r["Event"] == test + " Fail").ToList();
            DateTime last = tests.Count > 0 ? tests.Max(r => r.Date) : DateTime.MinValue;
            if (days > 0 && last < now.AddDays(-days))
            {
                alerts.Add("Not " + done + " within " + days + " days" + (tests.Count > 0 ? "" : " (never)"));
            }
            if (checkFail && tests.Any(r => r.Date == last && r["Event"] == test + " Fail"))
            {
                alerts.Add("Last " + name + " failed");
            }
        }
    }
}
