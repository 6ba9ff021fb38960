/*
 * Device tests for three parts of the app: the password check in LoginActivity, the cleanup,
 * ordering and persistence that RealmObjectStorage applies to saved events, and how EventAdapter
 * fills an event row. UI actions and storage reads run inside Device.Run, and toast messages are
 * checked afterwards through Device.Toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Widget;
using Beldato;
using beldato.Data;
using beldato.Objects;
using Xunit;

namespace beldato.Tests
{
    public class StartTests : DeviceTest
    {
        [Fact]
        public void LoginActivityStartedByIntentChecksThePassword()
        {
            var activity = Device.Start(typeof(LoginActivity), new Intent().PutExtra("EventId", "7"));
            var login = activity.FindViewById<Button>(Resource.Id.login_btn);

            Device.Run(() =>
            {
                activity.FindViewById<EditText>(Resource.Id.login_email_field).Text = "test";
                activity.FindViewById<EditText>(Resource.Id.login_password_field).Text = "4321";
                login.PerformClick();
            });
            // A wrong password shows the error toast and leaves the button enabled, so the user
            // can try again.
            Assert.StartsWith("Brugernavn eller adgangskode er forkert!", Device.Toasts.Last());
            Assert.True(login.Enabled);

            Device.Run(() =>
            {
                activity.FindViewById<EditText>(Resource.Id.login_password_field).Text = "1234";
                login.PerformClick();
            });
            // With 1234 the login succeeds, the message also appears in login_text, and the button
            // is disabled.
            Assert.StartsWith("Du er nu logget ind", Device.Toasts.Last());
            Assert.StartsWith("Du er nu logget ind", activity.FindViewById<TextView>(Resource.Id.login_text).Text);
            Assert.False(login.Enabled);
        }

        /// <summary>
        /// insertedDaysAgo moves DateTimeEventInserted back from now.
        /// </summary>
        static MobileEventsDTO Event(long id, DateTimeOffset date, string status = "", int insertedDaysAgo = 0)
        {
            return new MobileEventsDTO
            {
                Id = id,
                DateTime = date,
                DateTimeEventInserted = DateTimeOffset.UtcNow.AddDays(-insertedDaysAgo),
                Description = "Koncert " + id,
                Place = "Sted",
                Price = "100 kr",
                EventStatus = status
            };
        }

        [Fact]
        public void StoredEventsAreCleanedSortedAndKept()
        {
            var now = DateTimeOffset.UtcNow;
            var storage = new RealmObjectStorage();
            Assert.True(storage.InitializeRealm());
            // Expected outcome: event 2, five days in the past, is dropped, while event 4, one day
            // in the past, stays. The rest come back sorted by date: 4 at -1 day, 3 at +3, 5 at +5
            // and 1 at +9. Event 1, inserted 30 days ago, loses its Få billetter status, while
            // event 5, inserted 3 days ago, keeps it.
            storage.SaveEvent(Event(1, now.AddDays(9), "Få billetter", 30));
            storage.SaveEvent(Event(2, now.AddDays(-5)));
            storage.SaveEvent(Event(3, now.AddDays(3), "Udsolgt", 30));
            storage.SaveEvent(Event(4, now.AddDays(-1), "Aflyst", 30));
            storage.SaveEvent(Event(5, now.AddDays(5), "Få billetter", 3));

            List<MobileEventsDTO> events = null;
            Device.Run(() => events = storage.GetAllEvents());

            Assert.Equal(new long[] { 4, 3, 5, 1 }, events.Select(e => e.Id));
            Assert.Equal(new[] { "Aflyst", "Udsolgt", "Få billetter", "" }, events.Select(e => e.EventStatus));

            // A second storage instance sees the same result, so the cleanup is written to the
            // database and not only applied to the returned list.
            var again = new RealmObjectStorage();
            again.InitializeRealm();
            Assert.Equal(4, again.CountEvents());
            Assert.Null(again.FindById(2));
            Assert.Equal("", again.FindById(1).EventStatus);
        }

        [Fact]
        public void EventRowShowsShiftedTimeWeekdayAndStatus()
        {
            var events = new List<MobileEvents>
            {
                new MobileEvents { Id = 1, DateTime = new DateTimeOffset(2026, 12, 19, 23, 30, 0, TimeSpan.Zero), Description = "Koncert", Place = "Vega", Price = "200 kr", EventStatus = "Udsolgt" },
                new MobileEvents { Id = 2, DateTime = new DateTimeOffset(2026, 7, 10, 22, 30, 0, TimeSpan.Zero), Description = "Festival", Place = "Aarhus", Price = "", EventStatus = "" }
            };
            var adapter = new EventAdapter(new Activity(), events);

            var row = adapter.GetView(0, null, null);
            Assert.Equal("Koncert", row.FindViewById<TextView>(Resource.Id.eventDescription).Text);
            // 23:30 UTC on 19 December is shown as 00:30 the next day, one hour ahead. The weekday
            // comes from that shifted date, so it is Sunday rather than Saturday.
            Assert.Equal("20-12-2026 00:30:00", row.FindViewById<TextView>(Resource.Id.eventDateText).Text);
            Assert.Equal("(Søndag)", row.FindViewById<TextView>(Resource.Id.eventDay).Text);
            Assert.Equal("(Udsolgt)", row.FindViewById<TextView>(Resource.Id.eventStatus).Text);

            // Passing the first row back in as convertView checks that a reused view gets every
            // field overwritten. The July time shifts by two hours, and an empty status gives
            // empty text rather than empty parentheses.
            row = adapter.GetView(1, row, null);
            Assert.Equal("11-07-2026 00:30:00", row.FindViewById<TextView>(Resource.Id.eventDateText).Text);
            Assert.Equal("(Lørdag)", row.FindViewById<TextView>(Resource.Id.eventDay).Text);
            Assert.Equal("", row.FindViewById<TextView>(Resource.Id.eventStatus).Text);
            Assert.Equal(2, adapter.GetItemId(1));
        }
    }
}
