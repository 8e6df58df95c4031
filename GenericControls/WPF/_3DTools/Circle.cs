/*
 * Builds a flat filled disc as a WPF mesh. CreateMesh walks 180 equal angle steps around Position,
 * adding one triangle per step from the previous rim point, the centre and the next rim point, all
 * with a +Z normal. Radius and Position are stored through static property proxies whose change
 * callback calls OnGeometryChanged.
 */
using System;
using System.Windows.Media.Media3D;
using SmartFrame.WPF.Controls;

namespace SmartFrame.WPF._3DTools
{
    /// <summary>
    /// A Surface that draws a circle at the specified position and radius in the global XY plane.
    /// </summary>
    public sealed class Circle : Surface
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

        protected override Geometry3D CreateMesh()
        {
            var mesh = new MeshGeometry3D();
            var prev = PointForAngle(0);
            var up = new Vector3D(0, 0, 1);

            // i runs to 180 so the last angle is exactly 2π and the fan closes on the starting rim
            // point; with Radius 1 at the origin, i = 1 gives angle 0.0349 and rim point (0.99939,
            // 0.0349, 0).
            for(var i=1; i <= 180; i++)
            {
                var angle = DEG_PER_STEP_RAD*i;
                var next = PointForAngle(angle);

                // Add the three points of the triangle, as well as the normal
                mesh.Positions.Add(prev);
                mesh.Positions.Add(Position);
                mesh.Positions.Add(next);
                // No TriangleIndices are added, so WPF takes the positions in order as consecutive
                // triples.
                mesh.Normals.Add(up);
                mesh.Normals.Add(up);
                mesh.Normals.Add(up);

                prev = next;
            }

            mesh.Freeze();
            return mesh;
        }

        #endregion

        #region geometry construction

        private Point3D PointForAngle(double angle)
        {
            // Point on clock = (x + r cos(angle), y + r sin(angle), z)
            return new Point3D(
                Position.X + Radius * Math.Cos(angle),
                Position.Y + Radius * Math.Sin(angle),
                Position.Z);
        }

        #endregion

        #region data members

        private const double DEG_PER_STEP_RAD = 2 * Math.PI / 180;

        static PropertyProxy<double, Circle> RadiusProperty = new PropertyProxy<double, Circle>("Radius", 1.0, (d, e) => OnGeometryChanged(d, e));
        static PropertyProxy<Point3D, Circle> PositionProperty = new PropertyProxy<Point3D, Circle>("Position", new Point3D(0, 0, 0), (d, e) => OnGeometryChanged(d, e));

        #endregion
    }
}
