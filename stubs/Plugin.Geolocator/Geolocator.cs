// Stands in for the Plugin.Geolocator package: the phone's GPS. The host sets the position the
// device has (CrossGeolocator.Position); without one there is no fix.
using System;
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
        public static Position Position { get; set; }

        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        // The host's position; without one no fix comes within the timeout.
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var p = CrossGeolocator.Position;
            Console.WriteLine("[gps] position asked (" + timeout + "): " + (p == null ? "no fix" : p.Latitude + ", " + p.Longitude));
            return p == null ? Task.FromException<Position>(new TaskCanceledException("No position within " + timeout)) : Task.FromResult(p);
        }
    }
}
