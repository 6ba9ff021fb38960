/*
 * Keeps one boolean flag as the JSON text "true" or "false" in its own private SharedPreferences
 * file. Writes go through a single editor and are saved with Apply.
 */
using Android.Content;
using Android.App;
using Newtonsoft.Json;

namespace beldato.Preferences
{
    internal class InstantSearchPreferences
    {
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;
        private static readonly string InstantSearchBoolean = "InstantSearch";
        private static readonly string FILENAME = "InstantSearchBoolean";

        public InstantSearchPreferences()
        {
            Prefs = global::Android.App.Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string JSON
        {
            get { return Prefs.GetString(InstantSearchBoolean, null); }
            set
            {
                Editor.PutString(InstantSearchBoolean, value);
                Editor.Apply();
            }
        }

        public bool InstantSearch
        {
            get
            {
                try
                {
                    // A missing value (a null string), or any text that isn't a JSON boolean,
                    // throws and is read as false, so an unset flag means off.
                    return JsonConvert.DeserializeObject<bool>(JSON);
                }
                catch
                {
                    return false;
                }
            }
            set { JSON = JsonConvert.SerializeObject(value); }
        }

        public void Clear()
        {
            // Clear followed by Apply removes the stored flag, after which InstantSearch reads
            // false again.
            Editor.Clear();
            Editor.Apply();
        }
    }
}
