/*
 * Keeps a video overlay's camera parameters in step with one camera held by CamManager, in both
 * directions. Changes to field of view, scaling, location or direction made through the base
 * class's property setters reach the On*Changed overrides, which push the values to the bound
 * camera. Camera updates and index changes coming from the manager pull the camera's pose back in
 * through SetToCamera, and the inherited inSetToCamera flag keeps that pull from being pushed back
 * out. CurrentCamID starts at -1, and zero or below means no camera is bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generics.Manager;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace SmartFrame.Modules.View.TargetDraw
{
    [Serializable]
    public class VideoOverlayHelper : VideoOverlayHelperData, ICamSubscriber
    {
        public VideoOverlayHelper()
        {
        }
        public VideoOverlayHelper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        /// <summary>
        /// Hides the base method and only forwards to it, so this type writes exactly the base's
        /// members; calls through the ISerializable interface reach the base implementation
        /// directly, because this class does not re-implement the interface.
        /// </summary>
        public new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public event EventHandler ForceNewRendering;
        public void RaiseForceNewRenderingUpdate(object sender)
        {
            RaiseForceNewRenderingUpdate(sender, 0, null);
        }
        /// <summary>
        /// Does nothing without subscribers. When data is given, its settings and both render
        /// surfaces are moved into this object for the handlers and moved back afterwards, together
        /// with any setting changes the handlers made; surfaces this object held before are
        /// disposed by the RenderTarget and DestTarget setters during the first move.
        /// </summary>
        public void RaiseForceNewRenderingUpdate(object sender, int StreamNb, VideoOverlayHelperData data)
        {
            if (ForceNewRendering != null)
            {
                if (data != null)
                {
                    takeOver(data);
                }
                ForceNewRendering(sender, new EventArgsForStream(StreamNb));
                if (data != null)
                {
                    data.takeOver(this);
                }
            }
        }

        public event VideoModuleConntectedCheckEventHandler VideoModuleConntectedCheck;
        /// <summary>
        /// A subscriber reports through the ref flag; with no subscriber the caller's value is left
        /// unchanged.
        /// </summary>
        public void RaiseVideoModuleConntectedCheck(ref bool videoModuleIsConnected)
        {
            if (VideoModuleConntectedCheck != null)
            {
                VideoModuleConntectedCheck(this, ref videoModuleIsConnected);
            }
        }

        public bool hasHMI
        {
            get; set;
        }

        /// <summary>
        /// Each of these four overrides raises the public event through the base first, then pushes
        /// the new value to the bound camera.
        /// </summary>
        protected override void OnCameraLocationChanged()
        {
            base.OnCameraLocationChanged();
            adjustCamera();
        }
        protected override void OnCameraDirectionChanged()
        {
            base.OnCameraDirectionChanged();
            adjustCamera();
        }
        protected override void OnFieldOfViewChanged()
        {
            base.OnFieldOfViewChanged();
            adjustCamera();
        }
        protected override void OnScalingChanged()
        {
            base.OnScalingChanged();
            adjustCamera();
        }

        /// <summary>
        /// The base constructor's SetToDefault already reaches this while CurrentCamID is still -1,
        /// so it returns early then. The inSetToCamera check keeps values that are being pulled in
        /// from a camera from being pushed back while only partly applied. Only a camera that
        /// matches CurrentCamID and is valid is updated.
        /// </summary>
        private void adjustCamera()
        {
            if (this.CurrentCamID <= 0)
            {
                return;
            }
            if (inSetToCamera)
            {
                return;
            }
            var cams = CamManager.Instance.GetCameras().Where((c) => (c.Key == this.CurrentCamID && c.IsValid)).ToList();
            if (cams.Any())
            {
                AdjustCamera(cams[0]);
            }
        }

        /// <summary>
        /// A camera whose PositionIfc is not a CamPosition is left alone. Field of view goes from
        /// radians to degrees, and the pose is written only when cam.SN is zero or below; the
        /// manager is then notified with this helper as master.
        /// </summary>
        public void AdjustCamera(ICamItem cam)
        {
            var camPos = (cam?.PositionIfc as CamPosition);
            if (camPos == null)
            {
                return;
            }
            camPos.FieldOfView = Convert.ToSingle(BaseAngle.Rad2Deg(FieldOfView));
            camPos.Scaling = new Vector3D(Scaling.X, Scaling.Y, Scaling.Z);
            if (cam.SN <= 0)
            {
                camPos.Position = new Vector3D(CameraAdjustmentSet.cameraLocation.X, CameraAdjustmentSet.cameraLocation.Y, CameraAdjustmentSet.cameraLocation.Z);
                // The direction is stored as a look-at point, so the view vector is that point
                // minus the location; for the defaults (1,0,1.5) minus (-1.8,0,1.5) gives
                // (2.8,0,0), a level view along +X.
                var camOrientation = TrafoCalc.Cartesian2Polar(CameraAdjustmentSet.cameraDirection - CameraAdjustmentSet.cameraLocation);
                camPos.Angles.Yaw = new Angle180180(camOrientation.XYRotation.Deg);
                camPos.Angles.Pitch = new Angle180180(camOrientation.Tilt.Deg);
            }

            CamManager.Instance.UpdateCamera(this, cam);
        }

        public bool AddCamera(ICamSubscriber master, ICamItem camData)
        {
            return true;
        }
        public bool RemoveCamera(ICamSubscriber master, int key)
        {
            return true;
        }
        /// <summary>
        /// Ignores updates for other cameras. For the bound camera it reads the pose from the
        /// manager's own list rather than from camData.
        /// </summary>
        public bool UpdateCamera(ICamSubscriber master, ICamItem camData, params string[] fields)
        {
            if (camData == null || camData.Key != this.CurrentCamID)
            {
                return true;
            }
            foreach (var c in CamManager.Instance.GetCameras())
            {
                if (c.Key == this.CurrentCamID)
                {
                    var camPos = c.PositionIfc;
                    if (camPos == null)
                    {
                        break;
                    }
                    SetToCamera(camPos);
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// Nothing changes when no camera qualifies, when the chosen camera is already bound or
        /// when it has no position; otherwise CurrentCamID is set before the pose is pulled in.
        /// </summary>
        public bool SetIndex(ICamSubscriber master, List<int> keyOrder, int singleMode)
        {
            var overlayCam = getOverlayCam(keyOrder);
            if (overlayCam == null)
            {
                return true;
            }
            var newKey = overlayCam?.Key ?? this.CurrentCamID;
            if (newKey == this.CurrentCamID)
            {
                return true;
            }
            var camPos = overlayCam.PositionIfc;
            if (camPos == null)
            {
                return true;
            }
            this.CurrentCamID = overlayCam.Key;
            SetToCamera(camPos);
            return true;
        }
        /// <summary>
        /// Returns the first camera in keyOrder that is valid and active. For example, with
        /// keyOrder [3, 1], camera 3 inactive and camera 1 valid and active, camera 1 is returned;
        /// the result is null when no key qualifies, including for an empty list.
        /// </summary>
        private ICamItem getOverlayCam(List<int> keyOrder)
        {
            var cams = CamManager.Instance.GetCameras();
            foreach (var id in keyOrder)
            {
                var overlayCam = cams.Where((c) => (c.Key == id)&& c.IsValid && c.IsActive).ToList();
                if (overlayCam.Count() >= 1)
                {
                    return overlayCam[0];
                }
            }
            return null;
        }

        #region EventArgsForStream
        /// <summary>
        /// Carries the stream number to ForceNewRendering handlers; the internal constructor limits
        /// creation to this assembly.
        /// </summary>
        public class EventArgsForStream : EventArgs
        {
            internal EventArgsForStream(int StreamNb)
            {
                this.StreamNb = StreamNb;
            }
            public int StreamNb { get; set; }
        }
        #endregion
    }
}
