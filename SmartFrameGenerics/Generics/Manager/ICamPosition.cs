using SmartFrame.Basic;

namespace SmartFrame.Generics.Manager
{
    public interface ICamPosition
    {
        /// <summary>
        /// Camera looks along negative z.
        /// </summary>
        System.Windows.Media.Media3D.Vector3D Position { get; }   // In Meters, (-z) looking directions

        YawPitchRoll Angles { get; }

        // Derived numbers use for 3D scene based calculation of mapping of camera to viewport

        float FieldOfView { get; }


        /// <summary>
        /// Mirrored cameras change this from the default (1,1,1).
        /// </summary>
        System.Windows.Media.Media3D.Vector3D Scaling { get; }   // Default (1,1,1) although slightly changed for mirrowed cameras
    }
}
