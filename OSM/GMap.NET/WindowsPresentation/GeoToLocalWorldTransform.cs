using System;
using System.Windows;

namespace GMap.NET.WindowsPresentation
{
    /// <summary>
    /// Converts between geo coordinates and a local world frame in metres, tangent to the WGS84
    /// ellipsoid at the origin. The world X axis points to the azimuth given by the angle (0 = north,
    /// 90 = east) and the Y axis 90 degrees to the left of it, so angle 90 gives X east and Y north.
    /// </summary>
    public class GeoToLocalWorldTransform
    {
        const double SemiMajorAxis = 6378137.0;
        const double Eccentricity2 = 6.69437999014e-3;

        readonly PointLatLng origin;
        readonly double sinAngle;
        readonly double cosAngle;
        readonly double metresPerDegLat;
        readonly double metresPerDegLng;

        public GeoToLocalWorldTransform(PointLatLng origin, double angle)
        {
            this.origin = origin;
            double rad = angle * Math.PI / 180.0;
            sinAngle = Math.Sin(rad);
            cosAngle = Math.Cos(rad);
            double lat = origin.Lat * Math.PI / 180.0;
            double w = 1.0 - Eccentricity2 * Math.Sin(lat) * Math.Sin(lat);
            // Meridian and prime vertical radii of curvature at the origin.
            metresPerDegLat = SemiMajorAxis * (1.0 - Eccentricity2) / Math.Pow(w, 1.5) * Math.PI / 180.0;
            metresPerDegLng = SemiMajorAxis / Math.Sqrt(w) * Math.Cos(lat) * Math.PI / 180.0;
        }

        public Point GeoToWorld(PointLatLng geo)
        {
            double north = (geo.Lat - origin.Lat) * metresPerDegLat;
            double east = (geo.Lng - origin.Lng) * metresPerDegLng;
            return new Point(north * cosAngle + east * sinAngle, north * sinAngle - east * cosAngle);
        }

        public PointLatLng WorldToGeo(Point world)
        {
            double north = world.X * cosAngle + world.Y * sinAngle;
            double east = world.X * sinAngle - world.Y * cosAngle;
            return new PointLatLng(origin.Lat + north / metresPerDegLat, origin.Lng + east / metresPerDegLng);
        }
    }
}
