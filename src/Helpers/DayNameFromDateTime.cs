/*
 * Maps a date's weekday to its Danish name.
 */
using System;

namespace beldato.Helpers
{
    public class DayNameFromDateTime
    {
        public static string GetDayNameFromDateTime(DateTime dt)
        {
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Sunday: return "Søndag";
                case DayOfWeek.Monday: return "Mandag";
                case DayOfWeek.Tuesday: return "Tirsdag";
                case DayOfWeek.Wednesday: return "Onsdag";
                case DayOfWeek.Thursday: return "Torsdag";
                case DayOfWeek.Friday: return "Fredag";
                case DayOfWeek.Saturday: return "Lørdag";
                // Not reached for the seven defined weekdays; only an out-of-range DayOfWeek value
                // gets an empty string.
                default: return string.Empty;
            }
        }
    }
}
