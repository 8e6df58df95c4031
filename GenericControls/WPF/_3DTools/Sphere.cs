using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using SmartFrame.WPF.Controls;

namespace SmartFrame.WPF._3DTools
{
    /// <summary>
    /// A Surface that represents a sphere with a specified radius at a
    /// specified position.
    /// </summary>
    public sealed class Sphere : Surface
    {
        #region public properties

        public double Radius
        {
            get { return RadiusProperty.Get(this); }
            set { RadiusProperty.Set(this, value); }
        }

        public Point3D Position
        {
            get { return PositionProperty.Get(this); }
            set { PositionProperty.Set(this, value); }
        }

        #endregion

        #region creation

        /// <summary>
        /// Create the Sphere geometry.  This is called in response to any
        /// property changed event which may affect the geometry.
        /// </summary>
        /// <returns></returns>
        protected override Geometry3D CreateMesh()
        {
            // Builds a 65 x 65 vertex grid (4225 vertices) and 64 x 64 quads (8192 triangles).
            MeshGeometry3D geometry          = new MeshGeometry3D();

            // Create an array of positions.  This array contains a flattened version of
            // multidimensional array of points that we want to draw with triangles.  We will calculate
            // these points by iteratively drawing the sphere in latitude slices.
            for (int latitudeIndex = 0; latitudeIndex <= NUM_SEGMENTS; latitudeIndex++)
            {
                // Calculate the latitude (a value from -1 at the bottom to +1 at the top)
                double y = -1.0 + (latitudeIndex * STEP_SIZE);
		
                // Runs to NUM_SEGMENTS inclusive so the seam column is duplicated at 2π. That lets
                // texture u reach 1 there instead of wrapping back to 0.
                for (int longitudeIndex = 0; longitudeIndex <= NUM_SEGMENTS; longitudeIndex++)
                {
                    // Calculate the angle from the Z axis
                    double angle = DEG_PER_STEP_RAD * longitudeIndex;
			
                    geometry.Positions.Add(GetPosition(angle, y));
                    geometry.Normals.Add(GetNormal(angle, y));
                    geometry.TextureCoordinates.Add(GetTextureCoordinate(angle, y));
                }
            }

            // Construct the mesh triangles from adjacent array entries: top and bottom triangles.
            for (int latitudeIndex = 0; latitudeIndex < NUM_SEGMENTS; latitudeIndex++)
            {
                for (int longitudeIndex = 0; longitudeIndex < NUM_SEGMENTS; longitudeIndex++)
                {
                    // Four adjacent entries in the position array form a quadrilateral (two triangles).
                    int topLeft     = longitudeIndex;
                    int topRight    = longitudeIndex + 1;
                    // Each latitude row holds NUM_SEGMENTS + 1 = 65 vertices because of the
                    // duplicated seam column.
                    int offset      = (NUM_SEGMENTS + 1);
                    int startOfLat  = latitudeIndex * offset;
                    // Example: latitude 1, longitude 3 gives row starts 65 and 130, so the
                    // triangles are (68, 130+3=133, 69) and (69, 133, 134).
                    int startOfLat1 = (latitudeIndex + 1) * offset;
			
                    geometry.TriangleIndices.Add(startOfLat  + topLeft);
                    geometry.TriangleIndices.Add(startOfLat1 + topLeft);
                    geometry.TriangleIndices.Add(startOfLat  + topRight);
		
                    // The second triangle reuses the diagonal startOfLat + topRight / startOfLat1
                    // + topLeft, so the pair covers the quad without a gap.
                    geometry.TriangleIndices.Add(startOfLat  + topRight);
                    geometry.TriangleIndices.Add(startOfLat1 + topLeft);
                    geometry.TriangleIndices.Add(startOfLat1 + topRight);
                }
            }

            geometry.Freeze();

            return geometry;
        }

        #endregion

        #region private utilities

        /// <summary>
        /// y is a unit latitude from -1 to 1. The slice sits at height Radius * y with radius
        /// Radius * sqrt(1 - y²). Example: y = 0.5 gives a slice of about 0.866 * Radius at 0.5 *
        /// Radius above the centre.
        /// </summary>
        private Point3D GetPosition(double angle, double y)
        {
            // At y = 0 we have a circle with radius Radius, at y = 1 or -1 we
            // have a radius of 0.  Therefore the radius of the circle for the
            // current slice of latitude is given by Sqrt(Radius^2 - y^2).
            double currentRadius = Radius * Math.Sqrt(1.0 - y*y);
			
            // Add the position coordinates
            double x = currentRadius * Math.Cos(angle);
            double z = currentRadius * Math.Sin(angle);
            return new Point3D(Position.X + x, Position.Y + Radius * y, Position.Z + z);
        }

        /// <summary>
        /// This vector is not unit length. Its length equals Radius.
        /// </summary>
        private Vector3D GetNormal(double angle, double y)
        {
            // The normal points from the centre of the sphere to the position on its surface.
            return GetPosition(angle, y) - Position;
        }

        Point GetTextureCoordinate(double angle, double y)
        {
            // Default texture is "latitude/longitude" mapped to equal area rectangle, poles fully stretched.
            Matrix m = new Matrix();
            // u = angle / 2π runs 0 to 1 around the sphere. v = -y / 2 runs from 0.5 at the bottom
            // to -0.5 at the top.
            m.Scale(1 / (2 * Math.PI), -0.5);
            return new Point(angle, y) * m;
        }

        #endregion

        #region data members

        /// <summary>
        /// The same count serves latitude and longitude.
        /// </summary>
        private const int NUM_SEGMENTS = 64;
        /// <summary>
        /// Latitude step in unit y: 2 / 64 = 0.03125.
        /// </summary>
        private const double STEP_SIZE = 2.0 / NUM_SEGMENTS;
        /// <summary>
        /// Longitude step in radians: 2π / 64, i.e. 5.625 degrees.
        /// </summary>
        private const double DEG_PER_STEP_RAD = 2 * Math.PI / NUM_SEGMENTS;

        static PropertyProxy<double, Sphere> RadiusProperty = new PropertyProxy<double, Sphere>("Radius", 1.0, (d, e) => OnGeometryChanged(d, e));
        static PropertyProxy<Point3D, Sphere> PositionProperty = new PropertyProxy<Point3D, Sphere>("Position", new Point3D(0, 0, 0), (d, e) => OnGeometryChanged(d, e));

        #endregion
    }
}
