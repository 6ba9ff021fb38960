/*
 * Shows a searchable list of events, kept in a local Realm store and refreshed from the server.
 * OnCreate binds the views, opens or creates the store and loads the events. It then registers a
 * network receiver so that each connectivity change runs LoadEvents again, and OnDestroy
 * unregisters it. LoadEvents puts a JSON copy of the stored events in the events field, which
 * Search filters without touching the store. Buttons and list clicks open dialog fragments through
 * ShowFragment, and RefreshByParticipated lets a caller replace the shown list and the saved map
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Beldato;
using beldato.Data;
using beldato.Fragments;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;

namespace beldato
{
    [Activity(Label = "beldato", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        RealmObjectStorage realmObjectStorage;
        NetworkStatusBroadcastReceiver networkStatusBroadcastReceiver;
        ListView listEvents;
        EditText searchField;
        CheckBox instantSearch;
        List<MobileEvents> events;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);
            listEvents = FindViewById<ListView>(Resource.Id.listEvents);
            searchField = FindViewById<EditText>(Resource.Id.searchField);
            instantSearch = FindViewById<CheckBox>(Resource.Id.instantSearch);

            // Søg med knappen, eller mens der skrives når øjeblikkelig søgning er slået til
            FindViewById<Button>(Resource.Id.searchBtn).Click += (sender, e) => Search();
            // The saved value is restored before the CheckedChange handler is attached, so
            // restoring it does not write the preference straight back.
            instantSearch.Checked = new InstantSearchPreferences().InstantSearch;
            instantSearch.CheckedChange += (sender, e) => new InstantSearchPreferences().InstantSearch = instantSearch.Checked;
            searchField.TextChanged += (sender, e) =>
            {
                if (instantSearch.Checked)
                {
                    Search();
                }
            };

            realmObjectStorage = new RealmObjectStorage();
            // When InitializeRealm reports false, a new database instance is made before any event
            // is counted or read.
            if (!realmObjectStorage.InitializeRealm())
            {
                realmObjectStorage.NewDatabaseInstance();
            }
            // The first load runs before the receiver is registered, so events is already set when
            // a network change triggers a reload.
            LoadEvents();

            // Henter events igen når netværket skifter
            networkStatusBroadcastReceiver = new NetworkStatusBroadcastReceiver();
            networkStatusBroadcastReceiver.ConnectionStatusChanged += (sender, e) => LoadEvents();
            RegisterReceiver(networkStatusBroadcastReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));

            FindViewById<Button>(Resource.Id.loginBtn).Click += (sender, e) => ShowFragment(new LoginFragment(), new Bundle());
            FindViewById<Button>(Resource.Id.participatedYearBtn).Click += (sender, e) => ShowFragment(new ChooseYearParticipatedFragment(), new Bundle());
            FindViewById<Button>(Resource.Id.mapBtn).Click += (sender, e) =>
            {
                // Gives an empty list when nothing is saved, so the array put in the bundle is
                // never null.
                List<string> geoDates = new GeoDatePreferences().GeoDates ?? new List<string>();
                Bundle args = new Bundle();
                args.PutStringArray("DateTimeArray", geoDates.ToArray());
                // Serializing null gives the JSON text "null", so the fragment receives a position
                // string that holds no position.
                args.PutString("Position", JsonConvert.SerializeObject(null));
                ShowFragment(new GeographicOverviewFragment(), args);
            };
            // Et event markeres som deltaget når brugeren er logget ind, ellers logges der ind først
            listEvents.ItemClick += (sender, e) =>
            {
                Bundle args = new Bundle();
                args.PutString("EventId", e.Id.ToString());
                // Login state is judged only by whether an encrypted password is stored; the login
                // fragment receives the same EventId, so the chosen event is not lost.
                if (new UserPasswordEncryptedPreferences().UserPasswordEncrypted != null)
                {
                    ShowFragment(new ParticipatedFragment(), args);
                }
                else
                {
                    ShowFragment(new LoginFragment(), args);
                }
            };
        }

        protected override void OnDestroy()
        {
            // Pairs with the RegisterReceiver call in OnCreate; without it the receiver would stay
            // registered after the activity is gone.
            UnregisterReceiver(networkStatusBroadcastReceiver);
            base.OnDestroy();
        }

        // Online hentes events når events tabellen er ændret eller ingen er gemt; offline, eller når
        // serveren ikke svarer, vises de gemte
        void LoadEvents()
        {
            if (ConnectivityLogic.IsOnline())
            {
                try
                {
                    EventsTableAlteredPreferences eventsTableAlteredPreferences = new EventsTableAlteredPreferences();
                    DateTime eventsTableAltered = DataLayer.EventsTableAltered();
                    // Example: the saved time equals the server time and the store holds 5 events,
                    // so nothing is downloaded; with 0 stored events the download happens even
                    // when the times match.
                    if (eventsTableAlteredPreferences.EventsTableAltered != eventsTableAltered || realmObjectStorage.CountEvents() == 0)
                    {
                        List<MobileEventsDTO> meDTOList = DataLayer.GetEvents();
                        // Runs only after GetEvents has returned, so a failed download leaves the
                        // stored events as they were. The timestamp is saved last, so a failure
                        // while saving leaves the old time and the next online load retries.
                        realmObjectStorage.RemoveAllEvents();
                        foreach (MobileEventsDTO meDTO in meDTOList)
                        {
                            realmObjectStorage.SaveEvent(meDTO);
                        }
                        eventsTableAlteredPreferences.EventsTableAltered = eventsTableAltered;
                    }
                }
                catch (Exception)
                {
                    // Any failure while talking to the server falls through to showing whatever is
                    // already stored.
                    ConnectivityLogic.ShowWarning(this);
                }
            }
            else
            {
                ConnectivityLogic.ShowWarning(this);
            }
            // The JSON round trip builds new MobileEvents objects from what GetAllEvents returns;
            // Search and ShowEvents work on these objects.
            events = JsonConvert.DeserializeObject<List<MobileEvents>>(JsonConvert.SerializeObject(realmObjectStorage.GetAllEvents()));
            ShowEvents(events);
        }

        void ShowEvents(List<MobileEvents> list)
        {
            listEvents.Adapter = new EventAdapter(this, list);
        }

        // Ét ord søger på én værdi, flere på de to første; tekst med andet end ASCII søges uden normalisering
        void Search()
        {
            // The text is trimmed and lowercased, and an empty result shows all loaded events
            // again.
            string searchValue = searchField.Text.Trim().ToLower();
            if (searchValue == "")
            {
                ShowEvents(events);
                return;
            }
            // Runs of spaces give no empty entries: "a  b  c" gives three values, of which only
            // the first two are searched.
            string[] values = searchValue.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The whole trimmed text is checked, so a single non-ASCII character such as é (233)
            // makes both values go through the search without normalization.
            bool ascii = searchValue.All(c => c < 128);
            if (values.Length == 1)
            {
                ShowEvents(ascii ? SearchHelper.SearchByNormalizationOneValue(events, values[0]) : SearchHelper.SearchWithoutNormalizationOneValue(events, values[0]));
            }
            else
            {
                ShowEvents(ascii ? SearchHelper.SearchByNormalizationTwoValues(events, values[0], values[1]) : SearchHelper.SearchWithoutNormalizationTwoValues(events, values[0], values[1]));
            }
        }

        void ShowFragment(Android.Support.V4.App.DialogFragment fragment, Bundle args)
        {
            fragment.Arguments = args;
            fragment.Show(SupportFragmentManager, "Frag");
        }

        // Viser årets deltagede events og gemmer deres datoer til kortet
        public void RefreshByParticipated(string json, string hasParticipatedYear)
        {
            List<MobileEvents> participatedEvents = JsonConvert.DeserializeObject<List<MobileEvents>>(json);
            ShowEvents(participatedEvents);
            GeoDatePreferences geoDatePreferences = new GeoDatePreferences();
            // Only the exact string "true" saves dates; any other value, including "True", clears
            // the saved dates.
            if (hasParticipatedYear == "true")
            {
                // Each date is shifted by the hours that ReturnCentralEuropeLocalHours gives
                // before formatting. If it gives 2, an event at 23:00 on 01-06-2019 is saved as
                // 02-06-2019.
                geoDatePreferences.GeoDates = participatedEvents.Select(s => s.DateTime.DateTime.AddHours(FromUtcToLocalHours.ReturnCentralEuropeLocalHours(s.DateTime)).ToString("dd-MM-yyyy")).ToList();
            }
            else
            {
                geoDatePreferences.Clear();
            }
        }
    }
}
