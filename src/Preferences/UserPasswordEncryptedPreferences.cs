/*
 * Stores one string in its own private SharedPreferences file and returns it exactly as given.
 * Writes use the single editor created in the constructor and are saved with Apply, so the new
 * value can be read at once while the disk write finishes later.
 */
using Android.Content;
using Android.App;

namespace beldato.Preferences
{
    internal class UserPasswordEncryptedPreferences
    {
        ISharedPreferences Prefs;
        ISharedPreferencesEditor Editor;
        private static readonly string UserPasswordEncryptedStored = "UserPasswordEncryptedStored";
        private static readonly string FILENAME = "UserPasswordEncryptedFile";

        public UserPasswordEncryptedPreferences()
        {
            Prefs = global::Android.App.Application.Context.GetSharedPreferences(FILENAME, FileCreationMode.Private);
            Editor = Prefs.Edit();
        }

        string UserPasswordEncryptedValue
        {
            get { return Prefs.GetString(UserPasswordEncryptedStored, null); }
            set
            {
                Editor.PutString(UserPasswordEncryptedStored, value);
                Editor.Apply();
            }
        }

        public string UserPasswordEncrypted
        {
            get
            {
                try
                {
                    // Returns null when nothing has been saved or when reading fails.
                    return UserPasswordEncryptedValue;
                }
                catch
                {
                    return null;
                }
            }
            set { UserPasswordEncryptedValue = value; }
        }

        public void Clear()
        {
            // Clears the file, after which the getter returns null.
            Editor.Clear();
            Editor.Apply();
        }
    }
}
