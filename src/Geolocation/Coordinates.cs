/*
 * An immutable latitude and longitude pair in degrees, the input of GeolocationUtils' distance
 * calculation.
 */
namespace DravaRo.Client.Geolocation
{
    public class Coordinates
    {
        public Coordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
