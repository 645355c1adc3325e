// Stands in for Plugin.Geolocator (not served here): the phone's last known position, named by
// TORVANIA_POSITION (see PackagesStandIn.DeviceSettings). Only the members the app calls.
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using PackagesStandIn;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly SettingGeolocator current = new SettingGeolocator();

        public static IGeolocator Current => current;

        class SettingGeolocator : IGeolocator
        {
            /// <summary>
            /// Fixed at true here; the plugin on a phone reports whether the device has location
            /// support at all.
            /// </summary>
            public bool IsGeolocationAvailable => true;

            public bool IsGeolocationEnabled => DeviceSettings.LocationEnabled;

            public Task<Position> GetLastKnownLocationAsync()
            {
                if (!DeviceSettings.LocationEnabled || !DeviceSettings.TryGetPosition(out var latitude, out var longitude))
                    return Task.FromResult<Position>(null);
                return Task.FromResult(new Position(latitude, longitude));
            }
        }
    }
}
