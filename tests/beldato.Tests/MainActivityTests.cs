using System;
using System.IO;
using System.Linq;
using Android;
using Android.App;
using Android.Views;
using Android.Widget;
using Beldato;
using beldato.Data;
using beldato.Helpers;
using beldato.Objects;
using beldato.Preferences;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace beldato.Tests
{
    public class MainActivityTests : ServiceTest
    {
        /// <summary>
        /// Read once, so every event in the class is dated from the same instant, and the days
        /// added or subtracted decide which events are upcoming.
        /// </summary>
        static readonly DateTimeOffset Now = DateTimeOffset.UtcNow;

        static long[] Rows(Activity main) => ((EventAdapter)main.FindViewById<ListView>(Resource.Id.listEvents).Adapter).Events.Select(e => e.Id).ToArray();

        [Fact]
        public void ListsUpcomingEventsAndShowsStoredOnesOffline()
        {
            StartService("[" + Event(1, Now.AddDays(9)) + "," + Event(2, Now.AddDays(-5)) + "," + Event(3, Now.AddDays(2)) + "]");
            var main = Device.Start(typeof(MainActivity));
            // Event 2 lies five days in the past and is left out, and event 3, two days ahead,
            // comes before event 1, nine days ahead.
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.Empty(Device.Dialogs);

            Device.SetNetwork(false);
            Assert.IsType<AlertDialog>(Device.Dialogs.Single());
            // The first Back closes the offline alert and the second closes the activity, so no
            // activity is left.
            Device.Back();
            Device.Back();
            Assert.Empty(Device.Activities);

            File.WriteAllText(Path.Combine(ServiceFolder, "events.json"), "[" + Event(4, Now.AddDays(1)) + "]");
            main = Device.Start(typeof(MainActivity));
            // events.json now holds only event 4, yet the offline start still shows 3 and 1, the
            // events kept from the earlier run.
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.IsType<AlertDialog>(Device.Dialogs.Single());

            Device.Back();
            Device.SetNetwork(true);
            // When the network comes back, the list is reloaded from the service, which now has
            // event 4 only.
            Assert.Equal(new long[] { 4 }, Rows(main));

            Device.Back();
            // Port 1 is expected to refuse connections, so this start shows the stored list
            // together with an alert.
            Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:1/");
            main = Device.Start(typeof(MainActivity));
            Assert.Equal(new long[] { 4 }, Rows(main));
            Assert.IsType<AlertDialog>(Device.Dialogs.Single());
        }

        static void Type(Activity main, string text) => Device.Run(() => main.FindViewById<EditText>(Resource.Id.searchField).Text = text);

        [Fact]
        public void SearchFiltersTheList()
        {
            StartService("[" + Event(1, Now.AddDays(3), "Train, Århus") + "," + Event(2, Now.AddDays(4), "Vega, København") + "," + Event(3, Now.AddDays(5), "Posten, Odense") + "]");
            var main = Device.Start(typeof(MainActivity));
            var search = main.FindViewById<Button>(Resource.Id.searchBtn);

            Type(main, "  ARHUS ");
            // Typing alone leaves the list as it was, and only the search button filters it.
            Assert.Equal(new long[] { 1, 2, 3 }, Rows(main));
            Device.Run(() => search.PerformClick());
            // "  ARHUS " is expected to match "Train, Århus", so the search ignores case, outer
            // spaces and the ring over the A.
            Assert.Equal(new long[] { 1 }, Rows(main));

            Type(main, "odense  vega");
            Device.Run(() => search.PerformClick());
            // Each word matches on its own, so events 2 and 3 both show, and the double space adds
            // no empty word that would also match event 1.
            Assert.Equal(new long[] { 2, 3 }, Rows(main));

            Type(main, "københavn");
            Device.Run(() => search.PerformClick());
            Assert.Equal(new long[] { 2 }, Rows(main));

            Type(main, " ");
            Device.Run(() => search.PerformClick());
            Assert.Equal(new long[] { 1, 2, 3 }, Rows(main));
        }

        [Fact]
        public void InstantSearchFiltersWhileTypingAndIsKept()
        {
            StartService("[" + Event(1, Now.AddDays(3), "Train, Århus") + "," + Event(2, Now.AddDays(4), "Posten, Odense") + "]");
            var main = Device.Start(typeof(MainActivity));
            Device.Run(() => main.FindViewById<CheckBox>(Resource.Id.instantSearch).PerformClick());
            Type(main, "odense");
            // With the checkbox ticked, typing filters at once without tapping the search button.
            Assert.Equal(new long[] { 2 }, Rows(main));

            Device.Back();
            main = Device.Start(typeof(MainActivity));
            // The ticked state survives closing and restarting the activity.
            Assert.True(main.FindViewById<CheckBox>(Resource.Id.instantSearch).Checked);
            Type(main, "arhus");
            Assert.Equal(new long[] { 1 }, Rows(main));
        }

        /// <summary>
        /// The view of the topmost DialogFragment, or else the content of the last activity; an
        /// AlertDialog on top is passed over.
        /// </summary>
        static View Top => Device.Dialogs.LastOrDefault() is Android.Support.V4.App.DialogFragment fragment ? fragment.View : Device.Activities.Last().ContentView;

        static void Tap(int id) => Device.Run(() => Top.FindViewById<View>(id).PerformClick());

        static void Write(int id, string text) => Device.Run(() => Top.FindViewById<TextView>(id).Text = text);

        /// <summary>
        /// Always taps the activity's list, even while a dialog is shown.
        /// </summary>
        static void TapRow(int position) => Device.Run(() => Device.Activities.Last().FindViewById<ListView>(Resource.Id.listEvents).PerformItemClick(position));

        static void LogIn(string user, string password)
        {
            Write(Resource.Id.login_email_field, user);
            Write(Resource.Id.login_password_field, password);
            Tap(Resource.Id.login_btn);
        }

        [Fact]
        public void LoginStoresTheLoginEncrypted()
        {
            StartService("[]");
            Device.Start(typeof(MainActivity));
            Tap(Resource.Id.loginBtn);
            LogIn("anne", "pop");
            Assert.StartsWith("Brugernavn eller adgangskode er forkert!", Device.Toasts.Last());
            Assert.Null(new UserPasswordEncryptedPreferences().UserPasswordEncrypted);

            LogIn("anne", "rock");
            Assert.Empty(Device.Dialogs);
            var stored = JsonConvert.DeserializeObject<UserPasswordEncryptedDTO>(new UserPasswordEncryptedPreferences().UserPasswordEncrypted);
            // The stored login is JSON whose user and password are encrypted with DataLayer's
            // secret, so the stored name differs from the plain one and decrypts back to it.
            Assert.NotEqual("anne", stored.User);
            Assert.Equal("anne", AESCryptoHelper.Decrypt(stored.User, DataLayer.CryptoSecretPassword()));
            Assert.Equal("rock", AESCryptoHelper.Decrypt(stored.Password, DataLayer.CryptoSecretPassword()));
        }

        [Fact]
        public void TappedEventIsMarkedAsParticipated()
        {
            StartService("[" + Event(5, Now.AddDays(3)) + "]");
            Device.Start(typeof(MainActivity));
            TapRow(0);
            // Tapping a row while logged out opens the login dialog first, and after logging in
            // the participation dialog replaces it.
            Assert.IsType<LoginFragment>(Device.Dialogs.Single());
            LogIn("anne", "rock");
            Assert.IsType<ParticipatedFragment>(Device.Dialogs.Single());
            // With an empty users list the service refuses anne, so saving fails with the general
            // error and the button stays enabled.
            File.WriteAllText(Path.Combine(ServiceFolder, "users.json"), "{}");
            Tap(Resource.Id.participated_btn);
            Assert.Equal("Der opstod en fejl...", Device.Toasts.Last());
            Assert.True(Top.FindViewById<Button>(Resource.Id.participated_btn).Enabled);

            File.WriteAllText(Path.Combine(ServiceFolder, "users.json"), "{ \"anne\": \"rock\" }");
            Write(Resource.Id.participated_text, "Forreste række");
            Tap(Resource.Id.participated_btn);
            Assert.Equal("Eventet er markeret som deltager.", Device.Toasts.Last());

            Device.Back();
            TapRow(0);
            Assert.IsType<ParticipatedFragment>(Device.Dialogs.Single());
            Assert.Equal("Forreste række", Top.FindViewById<EditText>(Resource.Id.participated_text).Text);
            // Reopening the event shows the saved description, and the button is disabled because
            // the event is already marked.
            Assert.False(Top.FindViewById<Button>(Resource.Id.participated_btn).Enabled);

            Device.Back();
            Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:1/");
            TapRow(0);
            Assert.Equal("Der opstod en netværksfejl,\n tjek din internet forbindelse.", Device.Toasts.Last());
        }

        [Fact]
        public void ParticipatedYearListsThatYearsEvents()
        {
            int year = DateTime.Now.Year;
            // An event at 23:30 UTC on 1 March is expected to be dated 02-03 below, so the stored
            // dates are expected in a time zone ahead of UTC.
            var late = new DateTimeOffset(year, 3, 1, 23, 30, 0, TimeSpan.Zero);
            StartService("[" + Event(1, late) + "," + Event(2, late.AddYears(-1)) + "," + Event(3, late.AddDays(-20)) + "]");
            var main = Device.Start(typeof(MainActivity));
            Tap(Resource.Id.participatedYearBtn);
            Tap(Resource.Id.btnVaelg);
            // Choosing a year while logged out gives the toast that asks the user to log in again.
            Assert.Equal("Der opstod en fejl,\n login og prøv igen.", Device.Toasts.Last());

            Device.Back();
            Tap(Resource.Id.loginBtn);
            LogIn("anne", "rock");
            DataLayer.SaveParticipated("anne", "rock", 1, "");
            DataLayer.SaveParticipated("anne", "rock", 2, "");
            DataLayer.SaveParticipated("anne", "rock", 3, "");
            Tap(Resource.Id.participatedYearBtn);
            Tap(Resource.Id.btnVaelg);
            Assert.Equal("Du har deltaget/deltager i 2 events på det valgte år.", Device.Toasts.Last());
            Assert.Empty(Device.Dialogs);
            // Event 2 falls in the previous year, so 2 events are counted; event 3 comes before
            // event 1 by date, and GeoDates holds their dates as dd-MM-yyyy in that order.
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.Equal(new[] { "10-02-" + year, "02-03-" + year }, new GeoDatePreferences().GeoDates);

            Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:1/");
            Tap(Resource.Id.participatedYearBtn);
            Tap(Resource.Id.btnVaelg);
            Assert.Equal("Der opstod en netværksfejl,\n tjek din internet forbindelse.", Device.Toasts.Last());
            // On a network error the year dialog stays open, and the list and GeoDates keep the
            // previous result.
            Assert.IsType<ChooseYearParticipatedFragment>(Device.Dialogs.Single());
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.Equal(new[] { "10-02-" + year, "02-03-" + year }, new GeoDatePreferences().GeoDates);
        }

        [Fact]
        public void MapOpensTheChosenDateWithThePosition()
        {
            StartService("[]");
            var main = (MainActivity)Device.Start(typeof(MainActivity));
            // Gives the activity two participated events directly, without going through the
            // service.
            Device.Run(() => main.RefreshByParticipated("[" + Event(1, new DateTimeOffset(2026, 3, 1, 19, 0, 0, TimeSpan.Zero)) + "," + Event(2, new DateTimeOffset(2026, 4, 5, 19, 0, 0, TimeSpan.Zero)) + "]", "true"));
            Device.Position = new Position { Latitude = 55.5, Longitude = 12.25 };
            Tap(Resource.Id.mapBtn);
            Device.Run(() => Top.FindViewById<Spinner>(Resource.Id.getGeographicalOverviewSpinner).SetSelection(1));
            Tap(Resource.Id.DoGeographicalOverviewGet);
            // Index 1 of the spinner is expected to be 5 April, so the link carries dt=05-04-2026
            // and the position as latitude,longitude.
            Assert.Equal("https://www.gigcalendar.example/map/?dt=05-04-2026&p=55.5,12.25", Device.Opened.Single());
            Assert.Empty(Device.Dialogs);

            Device.Run(() => main.RefreshByParticipated("[]", "false"));
            Tap(Resource.Id.mapBtn);
            Tap(Resource.Id.DoGeographicalOverviewGet);
            // With an empty list and "false", the map dialog shows the unavailable toast and opens
            // no link, so only the earlier link remains.
            Assert.Equal("Funktionen er ikke tilgængelig, afslut events du har deltaget/deltager.", Device.Toasts.Last());
            Assert.Single(Device.Opened);
        }
    }
}
