/*
 * Turns an item's time into a short age text for feed rows, giving only the largest whole unit.
 */
using System;
using System.Globalization;

namespace LorveTec.Core
{
    public static class TimestampHelper
    {
        // timestamp: Unix seconds, as the feed's News.published.
        public static string getTimeDiffrence(string timestamp)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A null or non-numeric timestamp makes double.Parse throw; fractional seconds are
            // accepted.
            return getTimeDiffrence(epoch.AddSeconds(double.Parse(timestamp, CultureInfo.InvariantCulture)));
        }

        // date: a UTC time; answers "5d", "3h", "2m" or "10s".
        public static string getTimeDiffrence(DateTime date)
        {
            TimeSpan diffrence = DateTime.UtcNow.Subtract(date);

            int seconds = (int)diffrence.TotalSeconds;
            int minute = seconds / 60;
            int hour = minute / 60;
            // Days come from minutes. For example, 90000 seconds is 1500 minutes, 25 hours and 1
            // day, giving "1d"; 7200 seconds gives "2h".
            int day = minute / 1440;

            if (day > 0)
            {
                return day + "d";
            }
            else if (hour > 0)
            {
                return hour + "h";
            }
            else if (minute > 0)
            {
                return minute + "m";
            }
            // A time in the future gives a negative span, so no unit is above zero and the answer
            // is negative seconds, such as "-120s".
            return seconds + "s";
        }
    }
}
