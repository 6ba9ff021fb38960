/*
 * Checks the static DataLayer calls against the event service that each test starts with a JSON
 * array of events built from Event entries. The tests cover login, saving, reading and removing
 * one participation, paging a year's participated events, and fetching events with their change
 * time. They expect the pair anne and rock to be accepted and any other pair to be refused.
 */
using System;
using System.IO;
using System.Linq;
using beldato.Data;
using Xunit;

namespace beldato.Tests
{
    public class DataLayerTests : ServiceTest
    {
        [Fact]
        public void LoginNeedsTheRightPassword()
        {
            StartService("[]");
            Assert.True(DataLayer.IsLoggedIn("anne", "rock"));
            Assert.False(DataLayer.IsLoggedIn("anne", "pop"));
            Assert.False(DataLayer.IsLoggedIn("bo", "rock"));
        }

        [Fact]
        public void ParticipationIsSavedReadAndRemoved()
        {
            StartService("[" + Event(7, new DateTimeOffset(2026, 5, 1, 19, 0, 0, TimeSpan.Zero)) + "]");
            Assert.False(DataLayer.HasParticipated("anne", "rock", 7));

            // The description holds non-ASCII letters and a plus sign, so the asserts below check
            // that it comes back unchanged after saving.
            Assert.True(DataLayer.SaveParticipated("anne", "rock", 7, "Forreste række + ekstranummer"));
            Assert.True(DataLayer.HasParticipated("anne", "rock", 7));
            Assert.Equal("Forreste række + ekstranummer", DataLayer.GetHasParticipatedDescription("anne", "rock", 7));
            // A wrong password is expected to make the save report false.
            Assert.False(DataLayer.SaveParticipated("anne", "pop", 8, ""));

            Assert.True(DataLayer.RemoveParticipated("anne", "rock", 7));
            Assert.False(DataLayer.HasParticipated("anne", "rock", 7));
        }

        [Fact]
        public void ParticipatedEventsOfAYearComeInPages()
        {
            var may = new DateTimeOffset(2026, 5, 1, 19, 0, 0, TimeSpan.Zero);
            StartService("[" + Event(1, may.AddDays(20)) + "," + Event(2, may) + "," + Event(3, may.AddDays(10)) + "," + Event(4, may.AddYears(1)) + "," + Event(5, may.AddDays(1)) + "]");
            foreach (long id in new long[] { 1, 2, 3, 4 })
            {
                DataLayer.SaveParticipated("anne", "rock", id, "");
            }

            // Worked example: events 2, 3 and 1 fall in 2026 in that date order, 4 is a year later
            // and 5 was never saved. That leaves 3 events, which at 2 per page give 2 pages: page
            // 0 holds 2 and 3, and page 1 holds 1.
            Assert.Equal(2, DataLayer.GetTotalPagesPaging("anne", "rock", 2026, 2));
            Assert.Equal(new long[] { 2, 3 }, DataLayer.SkipTakeEventsUserHasParticipatedByYear("anne", "rock", 2026, 0, 2).Select(e => e.Id));
            Assert.Equal(new long[] { 1 }, DataLayer.SkipTakeEventsUserHasParticipatedByYear("anne", "rock", 2026, 1, 2).Select(e => e.Id));
            // A wrong password gives no pages and an empty list rather than an error.
            Assert.Equal(0, DataLayer.GetTotalPagesPaging("anne", "pop", 2026, 2));
            Assert.Empty(DataLayer.SkipTakeEventsUserHasParticipatedByYear("anne", "pop", 2026, 0, 2));
        }

        [Fact]
        public void EventsAndTheirChangeTimeAreFetched()
        {
            var date = new DateTimeOffset(2027, 1, 15, 19, 30, 0, TimeSpan.Zero);
            StartService("[" + Event(4, date, "København", "Udsolgt") + "]");
            var changed = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc);
            // Giving the file a known write time lets the test compare EventsTableAltered with an
            // exact value.
            File.SetLastWriteTimeUtc(Path.Combine(ServiceFolder, "events.json"), changed);

            Assert.True(DataLayer.IsOnline());
            Assert.Equal(changed, DataLayer.EventsTableAltered());
            var events = DataLayer.GetEvents();
            Assert.Equal(4, Assert.Single(events).Id);
            Assert.Equal(date, events[0].DateTime);
            Assert.Equal("København", events[0].Place);
            Assert.Equal("Udsolgt", events[0].EventStatus);
        }
    }
}
