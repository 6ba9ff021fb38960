using System;

namespace beldato.Helpers
{
    public class FromUtcToLocalHours
    {
        /// <summary>
        /// Central European offset from UTC at the given time: one hour, two in summer time.
        /// </summary>
        public static int ReturnCentralEuropeLocalHours(DateTimeOffset dateTime)
        {
            return (int)TimeZoneInfo.FindSystemTimeZoneById("Europe/Copenhagen").GetUtcOffset(dateTime).TotalHours;
        }
    }
}
