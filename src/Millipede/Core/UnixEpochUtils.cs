/*
 * Converts between DateTime values and Unix-epoch timestamps stored as double seconds, and
 * provides common time spans expressed in seconds.
 */
using System;

namespace Millipede.Core
{
    public static class UnixEpochUtils
    {
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const double MinuteToSeconds = 60;
        public const double HourToSeconds = 3600;
        public const double DayToSeconds = 86400;
        public const double WeekToSeconds = 604800;

        public static double Now
        {
            get
            {
                return UnixTimestamp();
            }
        }

        public static double UnixTimestamp()
        {
            return (DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// DateTime subtraction ignores Kind, so the argument must already be in UTC; a local time
        /// gives a result shifted by the local UTC offset.
        /// </summary>
        public static double UnixTimestamp(DateTime utcDateTime)
        {
            return (utcDateTime - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The result keeps the epoch's UTC kind.
        /// </summary>
        public static DateTime ToDateTime(double timestamp)
        {
            return UnixEpoch.AddSeconds(timestamp);
        }
    }
}
