/*
 * Persists a single DateTime as a JSON string in its own private preferences file and reads it
 * back as a nullable value.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Beldato;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using Newtonsoft.Json;
using System;
using System.Text;

namespace beldato
{
    class EventsTableAlteredPreferences
    {
        private static readonly string EventsTableAlteredDATETIME = "EventsTableAltered";
        private static readonly string FILENAME = "EventsTableAlteredDateTime";
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;

        public EventsTableAlteredPreferences()
        {
            Prefs = Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string DateTimeJSON
        {
            get
            {
                return Prefs.GetString(EventsTableAlteredDATETIME, null);
            }
            set
            {
                Editor.PutString(EventsTableAlteredDATETIME, value);
                Editor.Apply();
            }
        }

        public DateTime? EventsTableAltered
        {
            get
            {
                // Deserializes to a non-nullable DateTime, so a missing value, a stored JSON null
                // or malformed text all end in the catch and return null.
                try
                {
                    return JsonConvert.DeserializeObject<DateTime>(DateTimeJSON);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // A null value is saved as the JSON text null, which the getter turns back into
                // null.
                DateTimeJSON = JsonConvert.SerializeObject(value);
            }
        }

        public void Clear()
        {
            // Clears the only key this file holds.
            Editor.Clear();
            Editor.Apply();
        }
    }
}
