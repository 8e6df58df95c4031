using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace SmartFrame.Generic.Interfaces.DX3D
{
    /// <summary>
    /// View and projection matrices read together when placing objects on screen.
    /// </summary>
    public interface IViewProjection
    {
        Matrix View { get; }
        Matrix Projection { get; }
    }

    /// <summary>
    /// defines general camera automatic adjustment, if you need 
    /// automatic camera adjustment for showing X3D Objects
    /// your control will use this structure
    /// <see cref="SmartFrame.Generic.ExtMethods.ManagedDataEtxM"/>
    /// <see cref="SmartFrame.Generic.ExtMethods.DX3DAutoCameraAdjustmentExM"/>
    /// </summary>
    public struct CameraAdjustment 
    {
        /// <summary>
        /// Camera position in world space.
        /// </summary>
        public Vector3 cameraLocation;
        public Vector3 cameraDirection;
        /// <summary>
        /// Up vector sets camera roll; it should not be parallel to cameraDirection.
        /// </summary>
        public Vector3 cameraUpVector;
    }
}
