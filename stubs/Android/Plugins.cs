// Plain stand-in for the device services that Xam.Plugin.Connectivity, Xam.Plugin.Geolocator and
// Plugin.Permissions wrap; their state is the device's, in Device.cs.
using System;
using System.Threading.Tasks;
using Android;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();
        public bool IsConnected => Device.Connected;
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public class CrossGeolocator
    {
        public static bool IsSupported => true;
        public static CrossGeolocator Current { get; } = new CrossGeolocator();
        public bool IsGeolocationAvailable => true;
        public double DesiredAccuracy { get; set; }

        /// <summary>
        /// The timeout and DesiredAccuracy are ignored here, whereas the plugin uses the timeout to
        /// bound the wait.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (!Device.Granted.Contains(Manifest.Permission.AccessFineLocation) || Device.Position == null)
            {
                return Task.FromException<Position>(new InvalidOperationException("No position"));
            }
            return Task.FromResult(Device.Position);
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
