/*
 * Stores one string as is, without JSON, in a private SharedPreferences file, through a single
 * editor that saves with Apply.
 */
using Android.Content;
using Android.App;

namespace beldato.Preferences
{
    internal class UserGuidPreferences
    {
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;
        private static readonly string UserGuidStored = "UserGuidStored";
        private static readonly string FILENAME = "UserGuidFile";

        public UserGuidPreferences()
        {
            Prefs = global::Android.App.Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string UserGuidValue
        {
            get { return Prefs.GetString(UserGuidStored, null); }
            set
            {
                Editor.PutString(UserGuidStored, value);
                Editor.Apply();
            }
        }

        public string UserGuid
        {
            get
            {
                try
                {
                    // Returns null when nothing has been saved. The catch also turns a failure,
                    // such as a non-string value under this key, into null.
                    return UserGuidValue;
                }
                catch
                {
                    return null;
                }
            }
            set { UserGuidValue = value; }
        }

        public void Clear()
        {
            // Removes the stored value, so UserGuid reads null afterwards.
            Editor.Clear();
            Editor.Apply();
        }
    }
}
