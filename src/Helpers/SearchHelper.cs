/*
 * Filters a list of MobileEvents by one or two search strings and returns the matches ordered by
 * local event time. Each method turns the event time, shifted by FromUtcToLocalHours, into
 * dd-MM-yyyy HH:mm:ss text, and compares that text plus the lowercased Description, Place and
 * Price against the search values. An event matches when any field contains any value. The
 * normalized variants first decompose the text fields to FormD and drop every char at or above
 * 128, so accented letters compare by their base letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using beldato.Objects;

namespace beldato.Helpers
{
    public class SearchHelper
    {
        //Søgning for to søgeværdier m/normalisering
        public static List<MobileEvents> SearchByNormalizationTwoValues(List<MobileEvents> tmpEvents, string convertedSearchValue1, string convertedSearchValue2)
        {
            // Local time is the DateTime part plus the hours returned by
            // ReturnCentralEuropeLocalHours. If that returns 2, an event stored at 18:00 is
            // searched and sorted as 20:00:00. Normalizing drops the accent that FormD splits off
            // é, so Café matches cafe, while letters with no ASCII base such as ø vanish, so
            // København becomes kbenhavn.
            tmpEvents = tmpEvents.Where(w => w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(convertedSearchValue1) ||
                        w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(convertedSearchValue2) ||
                        new string(w.Description.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue1, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Description.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue2, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Place.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue1, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Place.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue2, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Price.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue1, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Price.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(convertedSearchValue2, StringComparison.OrdinalIgnoreCase)
                        ).OrderBy(x => x.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(x.DateTime))).ToList();
            // ToList builds a new list, so the caller's list is left unchanged. OrderBy is stable,
            // so events at the same local time keep their input order.
            return tmpEvents;
        }

        //Søgning for to søgeværdier u/normalisering
        public static List<MobileEvents> SearchWithoutNormalizationTwoValues(List<MobileEvents> tmpEvents, string convertedSearchValue1, string convertedSearchValue2)
        {
            // Text fields are only lowercased and searched ordinally here, so Café does not match
            // cafe.
            tmpEvents = tmpEvents.Where(w => w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(convertedSearchValue1) ||
                        w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(convertedSearchValue2) ||
                        w.Description.ToLower().Contains(convertedSearchValue1) ||
                        w.Description.ToLower().Contains(convertedSearchValue2) ||
                        w.Place.ToLower().Contains(convertedSearchValue1) ||
                        w.Place.ToLower().Contains(convertedSearchValue2) ||
                        w.Price.ToLower().Contains(convertedSearchValue1) ||
                        w.Price.ToLower().Contains(convertedSearchValue2)
                        ).OrderBy(x => x.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(x.DateTime))).ToList();
            return tmpEvents;
        }

        //Søgning for en søgeværdi m/normalisering
        public static List<MobileEvents> SearchByNormalizationOneValue(List<MobileEvents> tmpEvents, string searchValue)
        {
            // Description, Place and Price must not be null, since each is normalized and
            // lowercased without a check.
            tmpEvents = tmpEvents.Where(w => w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(searchValue) ||
                        new string(w.Description.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(searchValue, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Place.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(searchValue, StringComparison.OrdinalIgnoreCase) ||
                        new string(w.Price.Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray()).ToLower().Contains(searchValue, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(x.DateTime))).ToList();
            return tmpEvents;
        }

        //Søgning for en søgeværdi u/normalisering
        public static List<MobileEvents> SearchWithoutNormalizationOneValue(List<MobileEvents> tmpEvents, string searchValue)
        {
            // Contains is ordinal after ToLower, so the search value must be lowercase to match:
            // Jazz finds nothing in jazz. An empty value matches every event, because every string
            // contains the empty string.
            tmpEvents = tmpEvents.Where(w => w.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(w.DateTime)).ToString("dd-MM-yyyy HH:mm:ss").ToLower().Contains(searchValue) ||
                        w.Description.ToLower().Contains(searchValue) ||
                        w.Place.ToLower().Contains(searchValue) ||
                        w.Price.ToLower().Contains(searchValue)
                        ).OrderBy(x => x.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(x.DateTime))).ToList();
            // Returns the filtered, sorted copy, which may be empty but is never null.
            return tmpEvents;
        }
    }
}
