// Stands in for Android.Locations.Location: a position fix and the distance between two points on the earth.
namespace Android.Locations
{
    public partial class Location : Java.Lang.Object
    {
        public Location(string? provider) { Provider = provider; }
        public string? Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }

        public float DistanceTo(Location dest)
        {
            var results = new float[1];
            DistanceBetween(Latitude, Longitude, dest.Latitude, dest.Longitude, results);
            return results[0];
        }

        // Metres along the great circle (haversine on the WGS84 mean radius).
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            static double Rad(double deg) => deg * System.Math.PI / 180;
            double dLat = Rad(endLatitude - startLatitude), dLng = Rad(endLongitude - startLongitude);
            double a = System.Math.Pow(System.Math.Sin(dLat / 2), 2) + System.Math.Cos(Rad(startLatitude)) * System.Math.Cos(Rad(endLatitude)) * System.Math.Pow(System.Math.Sin(dLng / 2), 2);
            results[0] = (float)(2 * 6371008.8 * System.Math.Asin(System.Math.Sqrt(a)));
        }
    }
}
