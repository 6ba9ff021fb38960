/*
 * A dialog that lets the user pick a date string from a list passed in its arguments, then opens
 * the map page for that date in the browser, optionally with the device position. OnCreateView
 * reads DateTimeArray and a JSON-serialized Position from Arguments, fills the spinner and wires
 * both buttons. OnStart requests location permissions when either is missing, and the result is
 * forwarded to the Permissions plugin. DoGet reuses the passed position or fetches one from the
 * geolocator, adds it to the query as latitude,longitude, and dismisses the dialog.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using beldato.Helpers;

namespace beldato.Fragments
{
    //Fragment til visning og navigation til events i udlandet for kortet
    public class GeographicOverviewFragment : Android.Support.V4.App.DialogFragment
    {
        Spinner spinner;
        String[] dtArray;
        /// <summary>
        /// Starts as the caller's position. DoGet replaces it when it is null or exactly 0,0, so a
        /// fetched value stays for the next tap.
        /// </summary>
        Plugin.Geolocator.Abstractions.Position position = null;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.geographicOverview, container, false);
            spinner = view.FindViewById<Spinner>(Resource.Id.getGeographicalOverviewSpinner);
            spinner.ItemSelected += new EventHandler<Android.Widget.AdapterView.ItemSelectedEventArgs>(date_ItemSelected);

            //Hent data fra fragment constructors
            dtArray = Arguments.GetStringArray("DateTimeArray");
            // Arguments must be set by the caller. The position is Json.NET text, and a JSON null
            // gives a null position that DoGet will then fetch.
            String positionSerialized = Arguments.GetString("Position");
            position = JsonConvert.DeserializeObject<Plugin.Geolocator.Abstractions.Position>(positionSerialized);

            // The date strings are shown unchanged, and the selected one is put into the map URL
            // exactly as shown.
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this.Context,
                                    Android.Resource.Layout.SimpleSpinnerItem, dtArray);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;

            var buttonGet = view.FindViewById<Button>(Resource.Id.DoGeographicalOverviewGet);
            buttonGet.Click += DoGet;

            var buttonClose = view.FindViewById<Button>(Resource.Id.DoGeographicalOverviewClose);
            buttonClose.Click += DoClose;

            return view;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The plugin receives the result before the base class, so its pending permission
            // requests can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnStart()
        {
            base.OnStart();

            // Requests both location permissions together when either one is missing, and this
            // check runs each time the dialog starts.
            if (ContextCompat.CheckSelfPermission(this.Context, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted ||
                ContextCompat.CheckSelfPermission(this.Context, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
            {
                ActivityCompat.RequestPermissions(this.Activity, new string[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation }, 0);
            }
        }

        public async void DoGet(object sender, EventArgs e)
        {
            // The network check comes first, so the dialog stays open while offline.
            if (!ConnectivityLogic.IsOnline(true))
            {
                Toast.MakeText(this.Context, "Der opstod en netværksfejl,\n tjek din internet forbindelse.", ToastLength.Short).Show();
                return;
            }

            try
            {
                // An empty date list gives no selection, and the dialog then closes with a message
                // instead of opening the map.
                if (spinner.SelectedItem == null)
                {
                    Toast.MakeText(this.Context, "Funktionen er ikke tilgængelig, afslut events du har deltaget/deltager.", ToastLength.Long).Show();
                    this.Dismiss();
                    return;
                }

                String dtValue = spinner.SelectedItem.ToString();
                string pParam = "";

                //Returner valgte værdier
                if (CrossGeolocator.IsSupported && CrossGeolocator.Current.IsGeolocationAvailable)
                {
                    //Tjek for permission og position
                    bool pSuccess = false;
                    // A position at exactly 0,0 is treated as unknown and fetched again, the same
                    // as null.
                    if (position == null || (position.Longitude == 0 && position.Latitude == 0))
                    {
                        //Hent position
                        var locator = CrossGeolocator.Current;
                        locator.DesiredAccuracy = 50;

                        try
                        {
                            // Waits at most ten seconds for a fix.
                            position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                            if (position != null && (position.Longitude != 0 || position.Latitude != 0))
                            {
                                pSuccess = true;
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failed fetch only drops the position, and the map still opens
                            // without the p parameter.
                            pSuccess = false;
                        }
                    }
                    else
                    {
                        if (position != null && (position.Longitude != 0 || position.Latitude != 0))
                        {
                            pSuccess = true;
                        }
                    }

                    //Ændre p-param hvis sukker
                    if (pSuccess)
                    {
                        pParam = "&p=";
                        // Decimal commas from the current culture become points, so latitude 55,67
                        // and longitude 12,56 become p=55.67,12.56, where the single comma
                        // separates the two values.
                        pParam += position.Latitude.ToString().Replace(",", ".") + "," + position.Longitude.ToString().Replace(",", ".");
                    }
                }

                //Åben i browser
                var uri = Android.Net.Uri.Parse("https://www.gigcalendar.example/map/?dt=" + dtValue + pParam);
                var intent = new Intent(Intent.ActionView, uri);
                this.StartActivity(intent);
                // Dismisses only after the view intent has started. An exception from
                // StartActivity skips this line and lands in the catch below.
                this.Dismiss();

            }
            catch (Exception exc)
            {
                // Any error only shows a toast and leaves the dialog open.
                Toast.MakeText(this.Context, "Der opstod en fejl...", ToastLength.Short).Show();
            }
        }

        public void DoClose(object sender, EventArgs e)
        {
            this.Dismiss();
        }

        private void date_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
            // Shows the chosen date in a short toast each time the selection changes.
            string toast = string.Format("Du har valgt dato {0}", spinner.GetItemAtPosition(e.Position), dtArray[e.Position]);
            Toast.MakeText(this.Context, toast, ToastLength.Short).Show();
        }
    }
}
