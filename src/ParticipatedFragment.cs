/*
 * Dialog for marking one event, identified by the "EventId" argument, as attended, with a
 * description. When it opens online with stored credentials, it decrypts them and asks DataLayer
 * whether the event is already marked; if so, it shows the saved description and locks the input.
 * DoCreate saves through DataLayer.SaveParticipated on a background task and locks the input after
 * a successful save.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace beldato
{
    public class ParticipatedFragment : Android.Support.V4.App.DialogFragment
    {
        EditText txtDescriptionParticipated;      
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
            view = inflater.Inflate(Resource.Layout.ParticipatedLayout, container, false);
            // Kept as text and parsed with long.Parse at each use, so the argument must hold the
            // event's numeric id.
            Id = Arguments.GetString("EventId");

            txtDescriptionParticipated = view.FindViewById<EditText>(Resource.Id.participated_text);
            ViewCompat.SetBackgroundTintList(txtDescriptionParticipated, Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#606060")));

            // Buttons Click and TextView
            Button participatedButton = view.FindViewById<Button>(Resource.Id.participated_btn);
            participatedButton.Click += DoCreate;

            tv = view.FindViewById<TextView>(Resource.Id.participated_response_text);
            tv.Text = "";
            
            Button cancelButton = view.FindViewById<Button>(Resource.Id.participated_cancel_btn);
            cancelButton.Click += DoClose;

            // When offline, the view is still returned with its buttons wired but without the
            // status check; DoCreate checks connectivity again.
            if (!beldato.Helpers.ConnectivityLogic.IsOnline())
            {
                Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                return view;
            }

            UserPasswordEncryptedPreferences userPasswordEncryptedPreferences = new UserPasswordEncryptedPreferences();
            // Without stored credentials the form opens empty and editable.
            if (userPasswordEncryptedPreferences.UserPasswordEncrypted != null)
            {
                UserPasswordEncryptedDTO userPasswordEncryptedDTO = JsonConvert.DeserializeObject<UserPasswordEncryptedDTO>(userPasswordEncryptedPreferences.UserPasswordEncrypted);
                // Credentials are stored AES-encrypted and are decrypted here with the key from
                // CryptoSecretPassword.
                string tmpUser = AESCryptoHelper.Decrypt(userPasswordEncryptedDTO.User, DataLayer.CryptoSecretPassword());
                string tmpPassword = AESCryptoHelper.Decrypt(userPasswordEncryptedDTO.Password, DataLayer.CryptoSecretPassword());
                // The id parse and both DataLayer calls run on the UI thread. Any exception from
                // them is reported as a network error and leaves the form editable.
                try
                {
                    if (DataLayer.HasParticipated(tmpUser, tmpPassword, long.Parse(Id)))
                    {
                        txtDescriptionParticipated.Text = DataLayer.GetHasParticipatedDescription(tmpUser, tmpPassword, long.Parse(Id));
                        // Disabling the field and the button keeps an already marked event from
                        // being saved again.
                        txtDescriptionParticipated.Enabled = false;
                        participatedButton.Enabled = false;
                        tv.Text = "Eventet er allerede markeret som deltager.";
                    }
                }
                catch (Exception)
                {
                    Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                }
            }
            return view;
        }

        public async void DoCreate(object sender, EventArgs e)
        {
            if (!beldato.Helpers.ConnectivityLogic.IsOnline())
            {
                Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                return;
            }
            UserPasswordEncryptedPreferences userPasswordEncryptedPreferences = new UserPasswordEncryptedPreferences();
            // With no stored credentials the click does nothing.
            if (userPasswordEncryptedPreferences.UserPasswordEncrypted != null)
            {
                UserPasswordEncryptedDTO userPasswordEncryptedDTO = JsonConvert.DeserializeObject<UserPasswordEncryptedDTO>(userPasswordEncryptedPreferences.UserPasswordEncrypted);
                string tmpUser = AESCryptoHelper.Decrypt(userPasswordEncryptedDTO.User, DataLayer.CryptoSecretPassword());
                string tmpPassword = AESCryptoHelper.Decrypt(userPasswordEncryptedDTO.Password, DataLayer.CryptoSecretPassword());

                // The save runs off the UI thread, and its bool result decides the outcome after
                // the await.
                Task<bool> saveParticipatedTask = Task.Factory.StartNew(() =>
                {
                    return DataLayer.SaveParticipated(tmpUser, tmpPassword, long.Parse(Id), txtDescriptionParticipated.Text);
                });
                // On false a generic error is shown and the form stays editable, so the user can
                // retry.
                if (!await saveParticipatedTask)
                {
                    Toast.MakeText(Context, "Der opstod en fejl...", ToastLength.Short).Show();
                    return;
                }

                Toast.MakeText(Context, "Eventet er markeret som deltager.", ToastLength.Long).Show();
                // Found again through the stored view, because the button variable in OnCreateView
                // is local to that method.
                Button participatedButton = view.FindViewById<Button>(Resource.Id.participated_btn);
                participatedButton.Enabled = false;
                txtDescriptionParticipated.Enabled = false;
            }
        }

        public void DoClose(object sender, EventArgs e)
        {
            // Closes without saving anything.
            Dismiss();
        }
    } 
}
