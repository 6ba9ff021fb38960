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
    }
}
