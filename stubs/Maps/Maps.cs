// Stand-in for the Xamarin.Forms.Maps package (no registry here serves it): a map view that keeps its
// region and pins; the phone stand-in draws them as text and raises a pin's Clicked.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; } = new List<Pin>();
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan region) => VisibleRegion = region;
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
            => new MapSpan { Center = center, Radius = radius };
    }

    public struct Distance
    {
        public double Kilometers { get; private set; }

        public static Distance FromKilometers(double kilometers) => new Distance { Kilometers = kilometers };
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

    public class Pin
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }
}
