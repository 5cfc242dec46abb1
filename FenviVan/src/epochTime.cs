using System;

namespace FenviVan
{
    /// <summary>
    /// Seconds counted from 1970-01-01 00:00 local time, and the date format of the logs.
    /// </summary>
    public static class epochTime
    {
        public static string dateTimeFormat = "yyyy/MM/dd HH:mm:ss";

        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

        public static int now()
        {
            return DateTimeToEpoch(DateTime.Now);
        }

        public static int DateTimeToEpoch(DateTime dt)
        {
            return (int)(dt - epoch).TotalSeconds;
        }

        /// <summary>
        /// Monday 00:00 of the week that holds dt.
        /// </summary>
        public static int WeekStartEpoch(DateTime dt)
        {
            int daysSinceMonday = ((int)dt.DayOfWeek + 6) % 7;
            return DateTimeToEpoch(dt.Date.AddDays(-daysSinceMonday));
        }

        public static int SecondsIntoDay(DateTime dt)
        {
            return (int)dt.TimeOfDay.TotalSeconds;
        }
    }
}
