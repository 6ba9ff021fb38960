/*
 * Full-screen login that compares both fields with fixed text locally, with no server call and
 * nothing stored. A match shows a confirmation, hides the keyboard, clears both fields and
 * disables the login button. Cancelling finishes the activity.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content;
using Beldato;
using Android.Support.V7.App;
using beldato.Data;
using Android.Support.V4.View;
using Android.Graphics;
using beldato.Preferences;
using beldato.Helpers;
using beldato.Objects;
using Newtonsoft.Json;

namespace beldato
{
    [Activity(Label = "LoginActivity")]
    public class LoginActivity : AppCompatActivity
    {
        EditText email;
        EditText password;
        TextView tv;
        string Id;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoginLayout);

            // Null when the starting intent carries no EventId extra.
            Id = Intent.GetStringExtra("EventId");

            email = FindViewById<EditText>(Resource.Id.login_email_field);
            password = FindViewById<EditText>(Resource.Id.login_password_field);

            // Tints the underline of both input fields red.
            ViewCompat.SetBackgroundTintList(email, Android.Content.Res.ColorStateList.ValueOf(Color.ParseColor("#ff0000")));
            ViewCompat.SetBackgroundTintList(password, Android.Content.Res.ColorStateList.ValueOf(Color.ParseColor("#ff0000")));

            // Buttons Click and TextView
            Button logInBtn = FindViewById<Button>(Resource.Id.login_btn);
            logInBtn.Click += DoLogin;
            Button cancelBtn = FindViewById<Button>(Resource.Id.login_cancel_btn);
            cancelBtn.Click += DoCancel;

            tv = FindViewById<TextView>(Resource.Id.login_text);
            // Starts empty and is filled with the confirmation text after a successful login.
            tv.Text = "";
        }

        public void DoLogin(object sender, EventArgs e)
        {
            if (email.Text == "test" && password.Text == "1234")
            {
                string response = "Du er nu logget ind, du kan bruge funktionen\n uden at skulle logge ind igen.";
                Toast.MakeText(this, response, ToastLength.Long).Show();
                
                // hide keyboard after login
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                 // Hiding the keyboard needs a focused view's window token, so it is skipped when
                 // nothing has focus.
                 if (this.Window.CurrentFocus != null)
                {
                     inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, 0);
                }
               
                tv.Text = response;
                email.Text = "";
                password.Text = "";
                Button logInBtn = FindViewById<Button>(Resource.Id.login_btn);
                // Disabling the button stops a second login from the same screen.
                logInBtn.Enabled = false;

            }
            else
            {
                // On a mismatch both fields keep their text, so the user can correct them.
                Toast.MakeText(this, "Brugernavn eller adgangskode er forkert!\nDu kan oprette bruger på hjemmesiden.", ToastLength.Long).Show();
            }

        }

        public void DoCancel(object sender, EventArgs e)
        {
            // Closes the activity and returns to whatever started it.
            Finish();
        }
        
    }
}
