/*
 * Holds the settings of a 3D video overlay view: field of view in radians, scaling, a camera pose
 * given as location, look-at point and up vector, render switches and per-frame input state such
 * as mouse deltas and zoom requests. Setting FieldOfView, Scaling, CameraLocation or
 * CameraDirection through their properties raises a change event via a virtual hook that derived
 * types extend; writing the camera pose fields directly, as SetLocation, SetToDefault and
 * SetToCamera do, raises none. The object owns two Direct3D surfaces, which takeOver moves between
 * instances. A subset of the settings is persisted through ISerializable.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.View.TargetDraw.Settings;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Rectangle = System.Drawing.Rectangle;

namespace SmartFrame.Modules.View.TargetDraw
{
    [Serializable]
    public class VideoOverlayHelperData : ISerializable
    {
        /// <summary>
        /// Set only while SetToCamera runs, so overrides of the change hooks can tell an incoming
        /// camera pose from a user change.
        /// </summary>
        protected bool inSetToCamera;

        /// <summary>
        /// Neither copy nor GetObjectData carries this value, so a copied or deserialized object
        /// keeps its own.
        /// </summary>
        public int CurrentCamID { get; set; } = -1;

        /// <summary>
        /// SetToDefault leaves ZoomChangeDelta and SpeedDisplaySettings untouched, so they are set
        /// here after it.
        /// </summary>
        public VideoOverlayHelperData()
        {
            SetToDefault();
            ZoomChangeDelta = 2.0f;
            SpeedDisplaySettings = new VideoOverlaySpeedDisplaySettings();
        }

        /// <summary>
        /// Copies settings and per-frame state, including the raw UnmanagedSurface handle, but
        /// neither the owned render surfaces nor CurrentCamID. FieldOfView and Scaling go through
        /// their setters and raise change events, while the camera pose is assigned without events.
        /// </summary>
        public void copy(VideoOverlayHelperData other)
        {
            SpeedDisplaySettings = other.SpeedDisplaySettings;
            this.CameraDirectionChange = other.CameraDirectionChange;
            this.FieldOfView = other.FieldOfView;
            this.DirectionChangeDelta = other.DirectionChangeDelta;
            this.ZoomChangeDelta = other.ZoomChangeDelta;
            this.DirectionChanged = other.DirectionChanged;
            this.ZoomChanged = other.ZoomChanged;
            this.ClearColor = other.ClearColor;
            this.ObjectZPosOffset = other.ObjectZPosOffset;
            this.ObjectScalingFactor = other.ObjectScalingFactor;
            this.RenderLanes = other.RenderLanes;
            this.RenderGuideLines = other.RenderGuideLines;
            this.RenderStrings = other.RenderStrings;
            this.DeltaX = other.DeltaX;
            this.DeltaY = other.DeltaY;
            this.MouseMoved = other.MouseMoved;
            this.ZoomPositiv = other.ZoomPositiv;
            this.UpdateZoom = other.UpdateZoom;
            this.videoSize = other.videoSize;
            this.Updated = other.Updated;
            this.UnmanagedSurface = other.UnmanagedSurface;
            Scaling = other.Scaling;
            cameraAdjustment = other.cameraAdjustment;
        }

        /// <summary>
        /// The receiver's current surfaces are disposed by its setters before it takes the donor's.
        /// The donor's fields are cleared directly, bypassing its setters, so the moved surfaces
        /// are not disposed.
        /// </summary>
        internal void takeOver(VideoOverlayHelperData other)
        {
            copy(other);
            this.RenderTarget = other.renderTarget;
            other.renderTarget = null;
            this.DestTarget = other.destTarget;
            other.destTarget = null;
        }

        /// <summary>
        /// 50 degrees is stored in radians. The default camera stands at (-1.8, 0, 1.5) and looks
        /// at (1, 0, 1.5), a level view along +X, with +Z as up.
        /// </summary>
        public void SetToDefault()
        {
            FieldOfView = Convert.ToSingle(BaseAngle.Deg2Rad(50));
            Scaling = new Vector3(1, 1, 1);
            cameraAdjustment.cameraLocation = new Vector3(-1.8f, 0f, 1.5f);
            cameraAdjustment.cameraDirection = new Vector3(1, 0f, 1.5f);
            cameraAdjustment.cameraUpVector = new Vector3(0, 0.0f, 1.0f);
            RenderLanes = true;
            ObjectScalingFactor = 1.0f;
        }

        /// <summary>
        /// Degrees become radians, and the look-at point is placed 500 units from the location
        /// along the yaw and the negated pitch. The finally block clears the flag even when a
        /// conversion throws.
        /// </summary>
        public void SetToCamera(ICamPosition camPos)
        {
            if (camPos == null)
            {
                return;
            }
            try
            {
                inSetToCamera = true;
                FieldOfView = Convert.ToSingle(BaseAngle.Deg2Rad(camPos.FieldOfView));
                Scaling = new Vector3(Convert.ToSingle(camPos.Scaling.X),
                    Convert.ToSingle(camPos.Scaling.Y),
                    Convert.ToSingle(camPos.Scaling.Z));
                cameraAdjustment.cameraLocation = new Vector3(Convert.ToSingle(camPos.Position.X),
                    Convert.ToSingle(camPos.Position.Y),
                    Convert.ToSingle(camPos.Position.Z));
                var camOrientation = PolarCoordinates.CreateRad(500, camPos.Angles.Yaw.Rad, -camPos.Angles.Pitch.Rad);
                cameraAdjustment.cameraDirection = TrafoCalc.Polar2Cartesian(camOrientation) + cameraAdjustment.cameraLocation;
                cameraAdjustment.cameraUpVector = new Vector3(0, 0.0f, 1.0f);
            }
            finally
            {
                inSetToCamera = false;
            }
        }
        public VideoOverlaySpeedDisplaySettings SpeedDisplaySettings { get; set; }
        [XmlIgnore]
        public DriveViewMDXControl.CameraDirectionChange CameraDirectionChange { get; set; }
        /// <summary>
        /// Holds radians; every assignment raises FieldOfViewChanged, even when the value is
        /// unchanged.
        /// </summary>
        public float FieldOfView
        {
            get { return fieldOfView; }
            set
            {
                fieldOfView = value;
                OnFieldOfViewChanged();
            }
        }
        public float DirectionChangeDelta { get; set; }
        public float ZoomChangeDelta { get; set; }
        [XmlIgnore]
        public bool DirectionChanged { get; set; }
        [XmlIgnore]
        public bool ZoomChanged { get; set; }
        [XmlIgnore]
        public Color ClearColor { get; set; }
        /// <summary>
        /// Holds a point the camera looks at, not a unit vector; SetToCamera and AdjustCamera both
        /// treat it as location plus view vector.
        /// </summary>
        public Vector3 CameraDirection
        {
            get
            {
                return this.cameraAdjustment.cameraDirection;
            }
            set
            {
                this.cameraAdjustment.cameraDirection = value;
                OnCameraDirectionChanged();
            }
        }
        public Vector3 CameraLocation
        {
            get
            {
                return this.cameraAdjustment.cameraLocation;
            }
            set
            {
                this.cameraAdjustment.cameraLocation = value;
                OnCameraLocationChanged();
            }
        }
        public Vector3 Scaling
        {
            get
            {
                return this.scaling;
            }
            set
            {
                scaling = value;
                OnScalingChanged();
            }
        }
        public float ObjectZPosOffset { get; set; }
        public float ObjectScalingFactor { get; set; }
        public bool RenderLanes { get; set; }
        public bool RenderGuideLines { get; set; }
        public bool RenderStrings { get; set; }
        public CameraAdjustment CameraAdjustmentSet
        {
            get
            {
                return this.cameraAdjustment;
            }
        }

        public event EventHandler CameraLocationChanged;
        public event EventHandler CameraDirectionChanged;
        public event EventHandler FieldOfViewChanged;
        public event EventHandler ScalingChanged;

        /// <summary>
        /// These hooks are virtual so derived types can react; an override that calls the base
        /// keeps the public event raised.
        /// </summary>
        protected virtual void OnCameraLocationChanged()
        {
            CameraLocationChanged?.Invoke(this, new EventArgs());
        }
        protected virtual void OnCameraDirectionChanged()
        {
            CameraDirectionChanged?.Invoke(this, new EventArgs());
        }
        protected virtual void OnFieldOfViewChanged()
        {
            FieldOfViewChanged?.Invoke(this, new EventArgs());
        }
        protected virtual void OnScalingChanged()
        {
            ScalingChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Writes the field directly, so unlike the CameraLocation setter it raises no
        /// CameraLocationChanged.
        /// </summary>
        public void SetLocation(float x, float y, float z)
        {
            cameraAdjustment.cameraLocation = new Vector3(x, y, z);
        }
        public void GetLocation(out float x, out float y, out float z)
        {
            x = cameraAdjustment.cameraLocation.X;
            y = cameraAdjustment.cameraLocation.Y;
            z = cameraAdjustment.cameraLocation.Z;
        }

        public void SetScaling(float x, float y, float z)
        {
            this.Scaling = new Vector3(x, y, z);
        }
        /// <summary>
        /// Zero components are reported as 1, so a stored (0, 2, 1) yields (1, 2, 1); the stored
        /// value itself is not changed.
        /// </summary>
        public void GetScaling(out float x, out float y, out float z)
        {
            x = this.Scaling.X == 0 ? 1 : this.Scaling.X;
            y = this.Scaling.Y == 0 ? 1 : this.Scaling.Y;
            z = this.Scaling.Z == 0 ? 1 : this.Scaling.Z;
        }

        [XmlIgnore]
        public float DeltaX { get; set; }
        [XmlIgnore]
        public float DeltaY { get; set; }
        [XmlIgnore]
        public bool MouseMoved { get; set; }
        /// <summary>
        /// Marks the delta as pending through MouseMoved.
        /// </summary>
        public void SetMouseMoveDelta(float deltaX, float deltaY)
        {
            DeltaX = deltaX;
            DeltaY = deltaY;
            MouseMoved = true;
        }

        [XmlIgnore]
        public bool ZoomPositiv { get; set; }
        [XmlIgnore]
        public bool UpdateZoom { get; set; }
        /// <summary>
        /// Marks a zoom request through ZoomChanged; UpdateZoom is left as it is.
        /// </summary>
        public void SetZoom(bool positiv)
        {
            this.ZoomChanged = true;
            this.ZoomPositiv = positiv;
        }
        public Size VideoSize
        {
            get { return videoSize; }
            set { videoSize = value; }
        }
        [XmlIgnore]
        public bool Updated { get; set; }
        [XmlIgnore]
        public IntPtr UnmanagedSurface { get; set; }
        [XmlIgnore]
        public Surface RenderTarget
        {
            get
            {
                return renderTarget;
            }
            // The object owns the surface: assigning a new one, or null, disposes the one held
            // before.
            set
            {
                if (renderTarget != null)
                {
                    renderTarget.Dispose();
                }
                renderTarget = value;
            }
        }
        [XmlIgnore]
        public Surface DestTarget
        {
            get
            {
                return destTarget;
            }
            set
            {
                if (destTarget != null)
                {
                    destTarget.Dispose();
                }
                destTarget = value;
            }
        }
        private float fieldOfView;
        private Vector3 scaling = new Vector3(1, 1, 1);
        private CameraAdjustment cameraAdjustment;
        [XmlIgnore]
        private Size videoSize;
        private Surface renderTarget;
        private Surface destTarget;

        /// <summary>
        /// Writes eleven values. Per-frame state, the up vector, CurrentCamID and the surfaces are
        /// not stored.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FieldOfView", FieldOfView);
            info.AddValue("CameraDirection", this.CameraDirection);
            info.AddValue("CameraLocation", this.CameraLocation);
            info.AddValue("RenderLanes", this.RenderLanes);
            info.AddValue("DirectionChangeDelta", DirectionChangeDelta);
            info.AddValue("Scaling", Scaling);
            info.AddValue("RenderGuideLines", this.RenderGuideLines);
            info.AddValue("ObjectScalingFactor", this.ObjectScalingFactor);
            info.AddValue("ObjectZPosOffset", this.ObjectZPosOffset);
            info.AddValue("RenderStrings", this.RenderStrings);
            info.AddValue("SpeedDisplaySettings", this.SpeedDisplaySettings, typeof(VideoOverlaySpeedDisplaySettings));
        }

        /// <summary>
        /// Restores what GetObjectData writes without calling SetToDefault; the property setters
        /// raise change events as the values arrive.
        /// </summary>
        public VideoOverlayHelperData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                FieldOfView = info.GetSingle("FieldOfView");
                // A zero field of view is replaced by a fixed nonzero default.
                if (FieldOfView == 0)
                {
                    FieldOfView = 0.43633232f;
                }
                CameraDirection = (Vector3)info.GetValue("CameraDirection", CameraDirection.GetType());
                CameraLocation = (Vector3)info.GetValue("CameraLocation", CameraLocation.GetType());
                RenderLanes = info.GetBoolean("RenderLanes");
                DirectionChangeDelta = info.GetSingle("DirectionChangeDelta");

                // The next five values are read only when the stream holds more than five members,
                // and SpeedDisplaySettings only when it holds more than ten. Otherwise those
                // members keep their field defaults, and SpeedDisplaySettings gets a new instance.
                if (info.MemberCount > 5)
                {
                    Scaling = (Vector3)info.GetValue("Scaling", Scaling.GetType());
                    // Any zero component resets all three to 1, so (0, 2, 1) becomes (1, 1, 1).
                    if ((Scaling.X == 0) || (Scaling.Y == 0) || (Scaling.Z == 0))
                    {
                        Scaling = new Vector3(1f, 1f, 1f);
                    }
                    RenderGuideLines = info.GetBoolean("RenderGuideLines");
                    RenderStrings = info.GetBoolean("RenderStrings");
                    ObjectScalingFactor = info.GetSingle("ObjectScalingFactor");
                    if (ObjectScalingFactor == 0)
                    {
                        ObjectScalingFactor = 1.0f;
                    }
                    ObjectZPosOffset = info.GetSingle("ObjectZPosOffset");
                }
                if (info.MemberCount > 10)
                {
                    SpeedDisplaySettings = (VideoOverlaySpeedDisplaySettings)info.GetValue("SpeedDisplaySettings", typeof(VideoOverlaySpeedDisplaySettings));
                }
                else
                {
                    SpeedDisplaySettings = new VideoOverlaySpeedDisplaySettings();
                }
            }
            catch
            { }
            // A read failure is swallowed and keeps whatever was read before it. These two values
            // are set in every case; the up vector has to be set here because it is never
            // serialized.
            ZoomChangeDelta = 2.0f;
            cameraAdjustment.cameraUpVector = new Vector3(0, 0.0f, 1.0f);
        }
    }
}
