// Stand-in for the Xamarin.Forms.Maps package (not served by NuGet here): no map tiles are drawn;
// the map is shown as text, its region's centre and radius and each pin's label and position in
// Labels, updated when Pins change.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>
        /// Both values are kept as given; Xamarin.Forms.Maps clamps latitude to ±90 and longitude
        /// to ±180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) =>
            obj is Position other && other.Latitude == Latitude && other.Longitude == Longitude;

        public override int GetHashCode() => Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 397);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Latitude, Longitude);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum MapType
    {
        Street
    }

    public enum PinType
    {
        /// <summary>
        /// Place is the only value, so a new Pin's Type is Place; Xamarin.Forms.Maps defaults it to
        /// Generic.
        /// </summary>
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : ContentView
    {
        readonly MapSpan region;
        readonly StackLayout stack = new StackLayout();

        public Map(MapSpan region)
        {
            this.region = region;
            Pins.CollectionChanged += (sender, e) => Show();
            Content = stack;
            Show();
        }

        /// <summary>
        /// Only stored: these change nothing shown, unlike the library's map.
        /// </summary>
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        void Show()
        {
            stack.Children.Clear();
            stack.Children.Add(new Label
            {
                Text = string.Format(CultureInfo.InvariantCulture, "Map: {0} (radius {1:0} m)", region.Center, region.Radius.Meters)
            });
            foreach (Pin pin in Pins)
            {
                string address = string.IsNullOrEmpty(pin.Address) ? "" : " " + pin.Address;
                stack.Children.Add(new Label { Text = "Pin: " + pin.Label + " (" + pin.Position + ")" + address });
            }
        }
    }
}
