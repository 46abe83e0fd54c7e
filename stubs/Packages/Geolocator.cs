// Stand-in for Plugin.Geolocator: the device position is whatever the host set in Position.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        public Position Position { get; set; }

        public double DesiredAccuracy { get; set; }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        /// <summary>
        /// Timeout, token and heading are ignored; the host-set Position returns at once, with no
        /// device query.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            Task.FromResult(Position);

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Position);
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
