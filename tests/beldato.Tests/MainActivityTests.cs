using System;
using System.IO;
using System.Linq;
using Android;
using Android.App;
using Android.Widget;
using Beldato;
using Xunit;

namespace beldato.Tests
{
    public class MainActivityTests : ServiceTest
    {
        static readonly DateTimeOffset Now = DateTimeOffset.UtcNow;

        static long[] Rows(Activity main) => ((EventAdapter)main.FindViewById<ListView>(Resource.Id.listEvents).Adapter).Events.Select(e => e.Id).ToArray();

        [Fact]
        public void ListsUpcomingEventsAndShowsStoredOnesOffline()
        {
            StartService("[" + Event(1, Now.AddDays(9)) + "," + Event(2, Now.AddDays(-5)) + "," + Event(3, Now.AddDays(2)) + "]");
            var main = Device.Start(typeof(MainActivity));
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.Empty(Device.Dialogs);

            Device.SetNetwork(false);
            Assert.IsType<AlertDialog>(Device.Dialogs.Single());
            Device.Back();
            Device.Back();
            Assert.Empty(Device.Activities);

            File.WriteAllText(Path.Combine(ServiceFolder, "events.json"), "[" + Event(4, Now.AddDays(1)) + "]");
            main = Device.Start(typeof(MainActivity));
            Assert.Equal(new long[] { 3, 1 }, Rows(main));
            Assert.IsType<AlertDialog>(Device.Dialogs.Single());

            Device.Back();
            Device.SetNetwork(true);
            Assert.Equal(new long[] { 4 }, Rows(main));
        }

        static void Type(Activity main, string text) => Device.Run(() => main.FindViewById<EditText>(Resource.Id.searchField).Text = text);

        [Fact]
        public void SearchFiltersTheList()
        {
            StartService("[" + Event(1, Now.AddDays(3), "Train, Århus") + "," + Event(2, Now.AddDays(4), "Vega, København") + "," + Event(3, Now.AddDays(5), "Posten, Odense") + "]");
            var main = Device.Start(typeof(MainActivity));
            var search = main.FindViewById<Button>(Resource.Id.searchBtn);

            Type(main, "  ARHUS ");
            Assert.Equal(new long[] { 1, 2, 3 }, Rows(main));
            Device.Run(() => search.PerformClick());
            Assert.Equal(new long[] { 1 }, Rows(main));

            Type(main, "odense  vega");
            Device.Run(() => search.PerformClick());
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
            Assert.Equal(new long[] { 2 }, Rows(main));

            Device.Back();
            main = Device.Start(typeof(MainActivity));
            Assert.True(main.FindViewById<CheckBox>(Resource.Id.instantSearch).Checked);
            Type(main, "arhus");
            Assert.Equal(new long[] { 1 }, Rows(main));
        }
    }
}
