/*
 * Turns two coordinate pairs into a distance in meters, treating the Earth as a sphere of its mean
 * radius.
 */
using System;

namespace DravaRo.Client.Geolocation
{
    public static class GeolocationUtils
    {
        private const double EarthRadiusInMeters = 6371000;

        /// <summary>
        /// The great-circle (haversine) distance between two points given in degrees.
        /// </summary>
        public static double DistanceBetweenPointsInMeters(Coordinates from, Coordinates to)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;

            var latitudeDelta = ToRadians(to.Latitude - from.Latitude);
            var longitudeDelta = ToRadians(to.Longitude - from.Longitude);
            var a = Math.Pow(Math.Sin(latitudeDelta / 2), 2)
                + Math.Cos(ToRadians(from.Latitude)) * Math.Cos(ToRadians(to.Latitude)) * Math.Pow(Math.Sin(longitudeDelta / 2), 2);

            // Example: two points one degree of latitude apart on one meridian give a delta of
            // 0.017453 rad and an a of about 7.615e-5, so the result is 2 × 6371000 × 0.0087266 ≈
            // 111195 m.
            return 2 * EarthRadiusInMeters * Math.Asin(Math.Sqrt(a));
        }
    }
}
