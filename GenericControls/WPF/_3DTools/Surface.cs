using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SmartFrame.WPF._3DTools
{
    /// <summary>
    /// Base of the 3D shapes (Circle, Sphere): a ModelVisual3D holding one GeometryModel3D whose
    /// mesh the derived class builds, and builds again whenever a geometry property changes.
    /// </summary>
    public abstract class Surface : ModelVisual3D
    {
        private readonly GeometryModel3D model;

        protected Surface()
        {
            model = new GeometryModel3D(null, new DiffuseMaterial(Brushes.Gray));
            Content = model;
            model.Geometry = CreateMesh();
        }

        protected abstract Geometry3D CreateMesh();

        protected static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Surface surface = (Surface)d;
            surface.model.Geometry = surface.CreateMesh();
        }
    }
}
