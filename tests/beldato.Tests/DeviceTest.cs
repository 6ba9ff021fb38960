using System;
using System.IO;
using Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace beldato.Tests
{
    // Each test runs on a new device with an empty data folder.
    public abstract class DeviceTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "beldato-" + Guid.NewGuid());

        protected DeviceTest()
        {
            Device.Reset(DataFolder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(DataFolder, true);
        }
    }
}
