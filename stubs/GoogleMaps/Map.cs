// Stand-in for Xamarin.Forms.GoogleMaps: no map renderer here, so the Map keeps its pins and the
// region it was moved to for the host to list, and the host raises a pin's info-window tap.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        public bool MyLocationEnabled { get; set; }
        public bool IsShowingUser { get; set; }
        public bool HasZoomEnabled { get; set; }
        public bool HasScrollEnabled { get; set; }

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan;
        }

        /// <summary>
        /// What a tap on the pin's info window does.
        /// </summary>
        public void SendInfoWindowClicked(Pin pin)
        {
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public enum PinType
    {
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public object Tag { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public int ZIndex { get; set; }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public double Meters { get; private set; }

        public static Distance FromMiles(double miles) => new Distance { Meters = miles * MetersPerMile };
    }

    public class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    /// <summary>
    /// A marker image: a bundled file name, or a default marker's colour as hex.
    /// </summary>
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);

        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(color.ToHex());
    }
}
