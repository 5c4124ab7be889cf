using System;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class SmartProLogDateTimeExtensions
    {
        /// <summary>
        /// Convert a DateTime to SmartPro Log Timestamp, which is 64bits number composed by CO + US counter
        /// </summary>
        /// <param name="date">DateTime object</param>
        /// <returns>SmartPro Log Timestamp</returns>
        public static UInt64 ToSPLogTimestamp(this DateTime date)
        {
            // DateTime.MinValue and 0 map to each other in both directions, so an unset date
            // survives a round trip.
            if (date == DateTime.MinValue)
            {
                return 0;
            }
            //dateMS = 28/08/2016 11:20:00 00
            //epoch = 01/01/1970 00:00:00 00
            var epoch = new DateTime(1970, 1, 1);
            TimeSpan uniqueSeconds = date.Subtract(epoch);
            Double timestamp = uniqueSeconds.Ticks; //number of ticks since 1 Jan 1970
            // 429.4967296 is 2^32 / 10^7 ticks per second, so one second (10,000,000 ticks)
            // becomes exactly 1 << 32. Whole seconds land in the upper 32 bits and the fraction of
            // a second in the lower 32.
            timestamp = timestamp * 429.4967296;
            return (UInt64)timestamp;
        }

        /// <summary>
        /// Convert a SmatPro Log Timestamp into DateTime object.
        /// </summary>
        /// <param name="timestamp">SmartPro Log Timestamp</param>
        /// <returns>DateTime</returns>
        public static DateTime FromSPLogTimestamp(this UInt64 timestamp)
        {
            if (timestamp == 0)
            {
                return DateTime.MinValue;
            }

            // The upper 32 bits hold whole seconds since 1 Jan 1970.
            var date = new DateTime(1970, 1, 1).AddSeconds(timestamp >> 32);
            UInt64 US_counter = timestamp & 0xFFFFFFFF;
            US_counter *= 10000000;
            // The lower 32 bits count 2^-32 second steps. Times 10^7 and shifted right by 32, they
            // give ticks. The product stays below 2^64 (at most about 4.3e16).
            date = date.AddTicks((Int64)US_counter >> 32);
            return date;
        }
    }
}
