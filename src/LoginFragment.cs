/*
 * Login dialog that checks the entered credentials with DataLayer.IsLoggedIn. On success it
 * AES-encrypts user and password with the key from CryptoSecretPassword and stores them as JSON in
 * UserPasswordEncryptedPreferences, where ParticipatedFragment and ChooseYearParticipatedFragment
 * read them. On failure that stored value is set to null. When opened with an EventId, it goes on
 * to ParticipatedFragment for that event.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;
using System;
using System.Text;

namespace beldato
{
    public class LoginFragment : Android.Support.V4.App.DialogFragment
    {
        EditText email;
        EditText password;
        TextView tv;
        string Id;
        View view;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);   
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.LoginLayout, container, false);

            // Whoever shows this dialog must set Arguments even without an event. An absent key
            // gives null, which leads to a plain dismiss after login.
            Id = Arguments.GetString("EventId");

            email = view.FindViewById<EditText>(Resource.Id.login_email_field);
            password = view.FindViewById<EditText>(Resource.Id.login_password_field);

            // Grey underline tint for both input fields.
            ViewCompat.SetBackgroundTintList(email, Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#606060")));
            ViewCompat.SetBackgroundTintList(password, Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#606060")));

            // Buttons Click and TextView
            Button logInBtn = view.FindViewById<Button>(Resource.Id.login_btn);
            logInBtn.Click += DoLogin;
            Button cancelBtn = view.FindViewById<Button>(Resource.Id.login_cancel_btn);
            cancelBtn.Click += DoCancel;

            tv = view.FindViewById<TextView>(Resource.Id.login_text);
            tv.Text = "";

            return view;
        }

        public void DoLogin(object sender, EventArgs e)
        {        
            // Checked first so that no login attempt is made while offline.
            if (!ConnectivityLogic.IsOnline())
            {
                Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                return;
            }
            // Called directly from the click handler, so the UI thread waits until DataLayer
            // answers.
            if (DataLayer.IsLoggedIn(email.Text, password.Text))
            {
                string user = AESCryptoHelper.Encrypt(email.Text, DataLayer.CryptoSecretPassword());
                string password1 = AESCryptoHelper.Encrypt(password.Text, DataLayer.CryptoSecretPassword());
                // Only the encrypted forms are serialized; the plain text is cleared from the
                // fields further down.
                string json = JsonConvert.SerializeObject(new UserPasswordEncryptedDTO() { User = user, Password = password1 });
                // Assigning the property is this instance's only use. Other dialogs read the value
                // through new instances of the same class.
                UserPasswordEncryptedPreferences userPasswordEncryptedPreferences = new UserPasswordEncryptedPreferences
                {
                    UserPasswordEncrypted = json
                };
                string response = "Du er nu logget ind, du kan bruge funktionen\nuden at skulle logge ind igen.";
                Toast.MakeText(Context, response, ToastLength.Long).Show();

                // hide keyboard after login
                InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                // Hiding the keyboard needs a focused view's window token, so it is skipped when
                // nothing has focus.
                if (Activity.Window.CurrentFocus != null)
                {
                    inputManager.HideSoftInputFromWindow(Activity.CurrentFocus.WindowToken, 0);
                }

                tv.Text = response;
                email.Text = "";
                password.Text = "";
                Button logInBtn = view.FindViewById<Button>(Resource.Id.login_btn);
                logInBtn.Enabled = false;

                // Without an event the dialog just closes. With one, the id is handed on under the
                // same "EventId" key that ParticipatedFragment reads, and the new dialog is shown
                // on the activity's fragment manager before this one is dismissed.
                if (string.IsNullOrEmpty(Id))
                {
                    Dismiss();
                }
                else
                {
                    var fragment = new ParticipatedFragment();
                    Bundle args = new Bundle();
                    args.PutString("EventId", Id);
                    fragment.Arguments = args;
                    fragment.Show(Activity.SupportFragmentManager, "Frag");
                    Dismiss();
                }
            }
            else
            {
                // Clearing the stored value makes the other dialogs treat the user as logged out.
                UserPasswordEncryptedPreferences userPasswordEncryptedPreferences = new UserPasswordEncryptedPreferences
                {
                    UserPasswordEncrypted = null
                 };
                Toast.MakeText(Context, "Brugernavn eller adgangskode er forkert!\nDu kan oprette bruger på hjemmesiden.", ToastLength.Long).Show();
            }
        }

        public void DoCancel(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
