/*
 * Keeps a list of strings as one JSON string in a private SharedPreferences file. Writes go
 * through the one editor made in the constructor and use Apply, which updates memory at once and
 * saves to disk in the background.
 */
using System.Collections.Generic;
using Android.Content;
using Android.App;
using Newtonsoft.Json;

namespace beldato.Preferences
{
    internal class GeoDatePreferences
    {
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;
        private static readonly string GeoDateList = "GeoDate";
        private static readonly string FILENAME = "GeoDateList";

        public GeoDatePreferences()
        {
            Prefs = global::Android.App.Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string JSON
        {
            get { return Prefs.GetString(GeoDateList, null); }
            set
            {
                Editor.PutString(GeoDateList, value);
                Editor.Apply();
            }
        }

        public List<string> GeoDates
        {
            get
            {
                try
                {
                    // With nothing stored, JSON is null and deserializing throws, so this returns
                    // null; it also returns null for unreadable JSON.
                    return JsonConvert.DeserializeObject<List<string>>(JSON);
                }
                catch
                {
                    return null;
                }
            }
            set { JSON = JsonConvert.SerializeObject(value); }
        }

        public void Clear()
        {
            Editor.Clear();
            Editor.Apply();
        }
    }
}
