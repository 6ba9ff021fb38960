/*
 * Lets the user pick a year, loads every event the logged-in user took part in that year, and
 * passes them to the hosting MainActivity. OnCreateView fills the spinner and wires the buttons.
 * DoGet reads the stored encrypted credentials, shows a loading dialog through SetDialog, runs
 * GetData on a background task and, on success, sends the list as JSON with a "true"/"false" flag
 * to RefreshByParticipated before closing. SetDialog(true) must come before SetDialog(false),
 * because only the show branch assigns the dialog field.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Beldato;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace beldato
{
    public class ChooseYearParticipatedFragment : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// Years offered in the spinner, newest first, indexed by spinner position.
        /// </summary>
        List<int> yearList;
        Spinner spinner;
        /// <summary>
        /// Created on the first SetDialog call and reused for every later loading dialog.
        /// </summary>
        AlertDialog.Builder adb;
        Dialog dialog;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);          
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
           Bundle savedInstanceState)
        {            
            var view = inflater.Inflate(Resource.Layout.ChooseYearParticipatedLayout, container, false);
            // Spinner Item Selected Listener
            spinner = view.FindViewById<Spinner>(Resource.Id.spYears);
            spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(year_ItemSelected);
            // Loading years in a list 2013 - now
            yearList = new List<int>();
            // Adds 2013 up to and including the current year and then breaks; 2100 is only an
            // upper loop bound. With current year Y the list becomes 2013, 2014, ..., Y.
            for (int i = 2013; i < 2100; i++)
            {
                if (i < DateTime.Now.Year)
                {
                    yearList.Add(i);
                }
                else if (i == DateTime.Now.Year)
                {
                    yearList.Add(i);
                    break;
                }
                else if (i > DateTime.Now.Year)
                {
                    break;
                }
            }
            // Next year is appended after the loop, so after Reverse the list reads Y+1, Y, Y-1,
            // ..., 2013.
            yearList.Add((DateTime.Now.AddYears(1)).Year);                      
            yearList.Reverse();
            var adapter = new ArrayAdapter<int>(Context, Android.Resource.Layout.SimpleSpinnerItem, yearList);
            // Drop down layout style
            adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
            // Attaching data adapter to spinner
            spinner.Adapter = adapter;
            // Preselects index 1, which is the current year, because index 0 holds next year after
            // the reversal.
            spinner.SetSelection(1);
            view.FindViewById<Button>(Resource.Id.btnClose).Click += DoClose;
            view.FindViewById<Button>(Resource.Id.btnVaelg).Click += DoGet;                    
            return view;
        }

        public async void DoGet(object sender, EventArgs e)
        {
            // Checked first so that no loading dialog is shown while offline.
            if (!ConnectivityLogic.IsOnline())
            {
                Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                return;
            }
            string hasParticipatedYear = "";
            // The spinner holds ints, so this text is the year's digits, parsed back with
            // int.Parse inside the task.
            string selectedYear = spinner.SelectedItem.ToString();
            List<MobileEventsDTO> meDTOList = new List<MobileEventsDTO>();
            UserPasswordEncryptedPreferences userPasswordEncryptedPreferences = new UserPasswordEncryptedPreferences();
            // Without stored credentials the user is told to log in, and the activity is not
            // refreshed.
            if (userPasswordEncryptedPreferences.UserPasswordEncrypted != null)
            {
                UserPasswordEncryptedDTO userPasswordEncryptedDTO = JsonConvert.DeserializeObject<UserPasswordEncryptedDTO>(userPasswordEncryptedPreferences.UserPasswordEncrypted);
                SetDialog(true);
                // The paged calls run off the UI thread. Awaiting resumes here, so the toasts and
                // dialog calls that follow run in the fragment's context.
                Task<List<MobileEventsDTO>> task = Task.Factory.StartNew<List<MobileEventsDTO>>(() =>
                {
                    return GetData(userPasswordEncryptedDTO.User, userPasswordEncryptedDTO.Password, int.Parse(selectedYear));
                });
                try
                {
                    await task;
                }
                catch (Exception)
                {
                    // Any exception from GetData lands here. The loading dialog is closed first so
                    // it does not stay on screen.
                    SetDialog(false);
                    Toast.MakeText(Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                    return;
                }
                meDTOList = task.Result;
                Toast.MakeText(Context, "Du har deltaget/deltager i " + meDTOList.Count.ToString() + " events på det valgte år.", ToastLength.Short).Show();
                // The flag is passed as text: "true" when at least one event came back, "false"
                // for an empty list.
                if (meDTOList.Any())
                {
                    hasParticipatedYear = "true";
                }
                else
                {
                    hasParticipatedYear = "false";
                }
            }
            else
            {
                 Toast.MakeText(Context, "Der opstod en fejl,\n login og prøv igen.", ToastLength.Short).Show();
                 return;
            }
            // An empty list serializes to "[]", so the activity always receives a JSON array. The
            // cast on the next line expects the host activity to be MainActivity.
            string json = JsonConvert.SerializeObject(meDTOList);
            (Activity as MainActivity).RefreshByParticipated(json, hasParticipatedYear);
            SetDialog(false);
            Dismiss();
        }

        private void SetDialog(bool show)
        {
            if (adb == null)
            {
                adb = new AlertDialog.Builder(Context);
            }
            if (show == true)
            {
                // Each show builds a fresh dialog from the shared builder and overwrites the
                // field, so a hide closes only the most recent one.
                adb.SetView(Resource.Layout.loading);
                dialog = adb.Create();
                dialog.Show();
            }
            else
            {
                dialog.Dismiss();
            }
        }

        List<MobileEventsDTO> GetData(string user, string password, int year)
        {
            List<MobileEventsDTO> meDTOList = new List<MobileEventsDTO>();
            // Page size passed to both the page-count call and every page fetch, so the two agree.
            int Take = 300;
            // The stored user and password are AES-decrypted with the key from
            // CryptoSecretPassword before every DataLayer call.
            int TotalPages = DataLayer.GetTotalPagesPaging(AESCryptoHelper.Decrypt(user, DataLayer.CryptoSecretPassword()), AESCryptoHelper.Decrypt(password, DataLayer.CryptoSecretPassword()), year, Take);
            // Fetches pages 0 to TotalPages - 1 in order and concatenates them. A count of 3 makes
            // calls with i = 0, 1 and 2; a count of 0 returns an empty list.
            for (int i = 0; i < TotalPages; i++)
            {
                meDTOList.AddRange(DataLayer.SkipTakeEventsUserHasParticipatedByYear(AESCryptoHelper.Decrypt(user, DataLayer.CryptoSecretPassword()), AESCryptoHelper.Decrypt(password, DataLayer.CryptoSecretPassword()), year, i, Take));
            }         
            return meDTOList;
        }

        public void DoClose(object sender, EventArgs e)
        {
            // Closes without calling back into the activity, so its list stays unchanged.
            Dismiss();
        }

        void year_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
            // Shows the text of the item at the chosen position.
            string toast = string.Format("Du har valgt år {0}", spinner.GetItemAtPosition(e.Position), yearList[e.Position]);
            Toast.MakeText(Context, toast, ToastLength.Short).Show();
        }
    }
}
