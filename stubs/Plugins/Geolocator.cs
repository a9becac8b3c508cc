// Stand-in for the Xam.Plugin.Geolocator package (no registry here serves it): the phone's GPS, whose
// fix is set, as on an emulator, in PROJET11_GPS as "latitude,longitude".
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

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
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync(int timeoutMilliseconds)
        {
            var fix = (Environment.GetEnvironmentVariable("PROJET11_GPS") ?? throw new TimeoutException("no GPS fix")).Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(fix[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(fix[1], CultureInfo.InvariantCulture)
            });
        }
    }
}
