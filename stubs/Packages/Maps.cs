// Stands in for Xamarin.Forms.Maps 5 (not served here): the map view, its pins and the
// geometry types the app calls. There is no map tile engine: MoveToRegion shows the region at
// once, and the device stand-in prints the map's region and pins on its text screen.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Map : View
    {
        readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();

        public IList<Pin> Pins => pins;

        /// <summary>The region shown; the last MoveToRegion, as a renderer would show it.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public class Pin : Element
    {
        /// <summary>
        /// Plain auto-properties here, unlike Xamarin.Forms.Maps, where Position, Label and Type
        /// are bindable properties whose setters raise PropertyChanged.
        /// </summary>
        public Position Position { get; set; }
        public string Label { get; set; }
        public PinType Type { get; set; }

        public event EventHandler<PinClickedEventArgs> InfoWindowClicked;

        /// <summary>The info window was tapped; returns whether it is to be hidden.</summary>
        public bool SendInfoWindowClick()
        {
            var args = new PinClickedEventArgs();
            InfoWindowClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.0000},{1:0.0000}", Latitude, Longitude);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;
        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        const double KilometersPerDegree = 111.32;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.993216059187306E-05), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.993216059187306E-05), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latDegrees = 2 * radius.Kilometers / KilometersPerDegree;
            var lonDegrees = 2 * radius.Kilometers / (KilometersPerDegree * Math.Cos(center.Latitude * Math.PI / 180.0));
            return new MapSpan(center, latDegrees, lonDegrees);
        }

        public MapSpan WithZoom(double zoomFactor) =>
            new MapSpan(Center, Math.Min(90.0, LatitudeDegrees / zoomFactor), LongitudeDegrees / zoomFactor);
    }
}
