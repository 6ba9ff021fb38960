/*
 * Computes the great-circle distance between two coordinates given in degrees, using the haversine
 * formula, in miles or kilometres.
 */
using System;

namespace beldato.Helpers
{
    public static class DistanceUtility
    {
        public static double ToRadian(this double value)
        {
            return value * Math.PI / 180;
        }

        public enum DistanceUnit { Miles, Kilometers };

        public static double HaversineDistance(LatLng coord1, LatLng coord2, DistanceUnit unit)
        {
            double R = (unit == DistanceUnit.Miles) ? 3960 : 6371;

            double dLat = (coord2.Latitude - coord1.Latitude).ToRadian();
            double dLon = (coord2.Longitude - coord1.Longitude).ToRadian();
            double a =
                Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(coord1.Latitude.ToRadian()) * Math.Cos(coord2.Latitude.ToRadian()) *
                Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            // Min(1, …) stops rounding from pushing Asin's argument above 1 for nearly antipodal
            // points.
            double c = 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            // Example: (0,0) to (0,1) in kilometres gives dLon 0.017453 rad, a about 7.6e-5, c
            // 0.017453 and d about 111.2.
            double d = R * c;
            return d;
        }
    }

    public class LatLng
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public LatLng(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
        }
    }
}
