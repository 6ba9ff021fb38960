using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Beldato;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using Newtonsoft.Json;

namespace beldato
{
    [Activity(Label = "beldato", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        RealmObjectStorage realmObjectStorage;
        NetworkStatusBroadcastReceiver networkStatusBroadcastReceiver;
        ListView listEvents;
        List<MobileEvents> events;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);
            listEvents = FindViewById<ListView>(Resource.Id.listEvents);

            realmObjectStorage = new RealmObjectStorage();
            if (!realmObjectStorage.InitializeRealm())
            {
                realmObjectStorage.NewDatabaseInstance();
            }
            LoadEvents();

            // Henter events igen når netværket skifter
            networkStatusBroadcastReceiver = new NetworkStatusBroadcastReceiver();
            networkStatusBroadcastReceiver.ConnectionStatusChanged += (sender, e) => LoadEvents();
            RegisterReceiver(networkStatusBroadcastReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        protected override void OnDestroy()
        {
            UnregisterReceiver(networkStatusBroadcastReceiver);
            base.OnDestroy();
        }

        // Online hentes events når events tabellen er ændret eller ingen er gemt; offline vises de gemte
        void LoadEvents()
        {
            if (ConnectivityLogic.IsOnline())
            {
                EventsTableAlteredPreferences eventsTableAlteredPreferences = new EventsTableAlteredPreferences();
                DateTime eventsTableAltered = DataLayer.EventsTableAltered();
                if (eventsTableAlteredPreferences.EventsTableAltered != eventsTableAltered || realmObjectStorage.CountEvents() == 0)
                {
                    realmObjectStorage.RemoveAllEvents();
                    foreach (MobileEventsDTO meDTO in DataLayer.GetEvents())
                    {
                        realmObjectStorage.SaveEvent(meDTO);
                    }
                    eventsTableAlteredPreferences.EventsTableAltered = eventsTableAltered;
                }
            }
            else
            {
                ConnectivityLogic.ShowWarning(this);
            }
            events = JsonConvert.DeserializeObject<List<MobileEvents>>(JsonConvert.SerializeObject(realmObjectStorage.GetAllEvents()));
            ShowEvents(events);
        }

        void ShowEvents(List<MobileEvents> list)
        {
            listEvents.Adapter = new EventAdapter(this, list);
        }

        public void RefreshByParticipated(string json, string hasParticipatedYear)
        {
        }
    }
}
