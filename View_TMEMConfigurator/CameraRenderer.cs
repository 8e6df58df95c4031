/*
 * Draws each configured camera as a small outline with its name on the TMEM canvas, and manages
 * one floating detail popup per camera. Update draws only cameras not yet tracked as drawn, and
 * refreshes only popups whose camera is not yet in AuxObjects. Property changes call Invalidate,
 * which drops the camera from those sets so the next Update redraws it. Popups are created on
 * demand by ShowPopup or SwapPopup and kept in PopupList, keyed by the camera settings object.
 * They are discarded once their camera leaves Settings.TISF.Cameras.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Windows;


using Vector = System.Windows.Vector;
using Point = System.Windows.Point;
using Color = System.Drawing.Color;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using System.Windows.Media;
using WPFHostControl = SmartFrame.Modules.View.TMEMConfigurator.ContextMenus.WPFHostControl;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class CameraRenderer : RenderControlTMEM, IHMIExecutor
    {
        /// <summary>
        /// One hosted popup per camera settings object; it is accessed under a lock on itself, and
        /// Dispose sets it to null.
        /// </summary>
        Dictionary<TISF.CameraSettings, WPFHostControl> PopupList = new Dictionary<TISF.CameraSettings, WPFHostControl>();

        public CameraRenderer(MDXTMEMControl master)
            : base(master)
        {
        }

        /// <summary>
        /// Disposes and forgets every popup before the base class removes the drawn overlays and
        /// drops its tracking sets; a second call returns at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            if (disposing)
            {
                if (PopupList != null)
                {
                    foreach (WPFHostControl popup in PopupList.Values)
                        popup.Dispose();
                    PopupList.Clear();
                    PopupList = null;
                }

            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only newly added or invalidated cameras are rebuilt, because a camera found in any
        /// tracking set is skipped. A popup is refreshed only while its camera is missing from
        /// AuxObjects, which UpdatePopup fills and invalidation clears. Popups of removed cameras
        /// are dropped at the end.
        /// </summary>
        public override void Update()
        {
            base.Update();

            lock (Settings.TISF.Cameras)
            {
                foreach (TISF.CameraSettings cs in Settings.TISF.Cameras.Values)
                    if (!hasObject(cs))
                        Update(cs);
            }

            lock (PopupList)
            {
                foreach (TISF.CameraSettings cs in PopupList.Keys)
                    if (!AuxObjects.Contains(cs))
                        UpdatePopup(cs, PopupList[cs].Host.Child as CameraPopup);
            }
            this.UpdatePopups();

        }

        /// <summary>
        /// Builds the symbol from two vectors rotated by the yaw in degrees: dy, of length 3,
        /// points along the view and dz, of length 2, points sideways. With yaw 0 and position
        /// (10,5), the first three lines form a triangle (10,5), (13,7), (13,3) in front of the
        /// position. The next four form a rectangle from x 4 to 10 and y 3 to 7 behind it, and the
        /// label sits at its centre (7,5).
        /// </summary>
        public void Update(TISF.CameraSettings cs)
        {
            // Inactive cameras use the separate inactive colour, which is why "IsActive" is among
            // the properties that trigger a redraw.
            Color color = cs.IsActive ? Settings.CameraColor : Settings.CameraInactiveColor;

            Vector dy = new Vector(3, 0);
            Vector dz = new Vector(0, 2);

            Matrix mat = new Matrix();
            mat.Rotate(cs.CameraPosition.Yaw);
            dy = Vector.Multiply(dy, mat);
            dz = Vector.Multiply(dz, mat);

            List<Line2D> lines = new List<Line2D>();
            List<String2D> stings = new List<String2D>();

            Point pos = new Point(cs.CameraPosition.Position.X, cs.CameraPosition.Position.Y);
            lines.Add(new Line2D(LineTypes.Camera, pos.getPointF(), (pos + dz + dy).getPointF(), color)
                {
                    Width = 3,
                });
            lines.Add(new Line2D(LineTypes.Camera, (pos + dz + dy).getPointF(), (pos - dz + dy).getPointF(), color)
            {
                Width = 3,
            });
            lines.Add(new Line2D(LineTypes.Camera, pos.getPointF(), (pos - dz + dy).getPointF(), color)
            {
                Width = 3,
            });
            // Moves the reference point one dy back, so the rectangle is centred behind the camera
            // and the label lands in its middle.
            pos -= dy;
            lines.Add(new Line2D(LineTypes.Camera, (pos + dy + dz).getPointF(), (pos - dy + dz).getPointF(), color)
            {
                Width = 3,
            });
            lines.Add(new Line2D(LineTypes.Camera, (pos + dy + dz).getPointF(), (pos + dy - dz).getPointF(), color)
            {
                Width = 3,
            });
            lines.Add(new Line2D(LineTypes.Camera, (pos - dy - dz).getPointF(), (pos - dy + dz).getPointF(), color)
            {
                Width = 3,
            });
            lines.Add(new Line2D(LineTypes.Camera, (pos - dy - dz).getPointF(), (pos + dy - dz).getPointF(), color)
            {
                Width = 3,
            });

            String2D stringCam2D = new String2D(LineTypes.Camera, pos.getPointF(), cs.HMIName, color, 8);
            stings.Add(stringCam2D);

            // The overlay is keyed by the camera settings object. Registering it in both sets
            // afterwards makes hasObject true, so Update will not rebuild it until Invalidate
            // removes it again.
            RenderControl.UpdateStrings(cs, stings);
            RenderControl.UpdateLines(cs, lines);

            lock (LineObjects)
                LineObjects.Add(cs);
            lock (StringObjects)
                StringObjects.Add(cs);

        }

        /// <summary>
        /// The "TISFSettings" check does not return, so the same event can still reach the later
        /// cases. Position changes come from the CamPositionSettings object, not from the camera,
        /// so the loop finds the owning camera and invalidates only that one. For a camera sender,
        /// only the listed properties trigger a redraw.
        /// </summary>
        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("TISFSettings"))
                UpdatePopups();

            if (e.PropertyName.Equals("CameraColor"))
            {
                foreach (TISF.CameraSettings cs in tisf.Cameras.Values)
                    this.Invalidate(cs);
                return;
            }
            if (sender is CamPositionSettings)
            {
                foreach (TISF.CameraSettings c2 in tisf.Cameras.Values)
                {
                    if (sender == c2.CameraPosition)
                    {
                        Invalidate(c2);
                        break;
                    }
                }
                return;
            }

            if (sender is TISF.CameraSettings)
            {
                if (
                    EventHelper.IsProperty(e, new string[] { "IsActive", "HMIName", "Name", "IsAssigned", "NetworkAddress"})
                    )
                    this.Invalidate(sender);
                return;
            }
        }


        /// <summary>
        /// Reacts to a click at screen point at. Without a popup, one is created and shown; an
        /// inactive camera's popup is only hidden; otherwise the popup's visibility is flipped.
        /// </summary>
        internal void SwapPopup(TISF.CameraSettings cs, Point at)
        {
            lock (PopupList)
            {
                if (!PopupList.ContainsKey(cs))
                {
                    ShowPopup(cs, at);
                }
                else
                {
                    if ((cs == null) || (!cs.IsActive))
                        PopupList[cs].Visible = false;
                    else
                        PopupList[cs].Visible = !PopupList[cs].Visible;
                }
            }
        }

        /// <summary>
        /// Inactive cameras get no popup. The first call for a camera wraps a new CameraPopup in a
        /// host and stores it. Every call moves the popup to at, converted from screen to client
        /// coordinates, and flips its visibility. Any exception is swallowed, leaving the call
        /// without effect.
        /// </summary>
        internal void ShowPopup(TISF.CameraSettings cs, Point at)
        {
            if (!cs.IsActive)
                return;
            try
            {
                lock (PopupList)
                {
                    if (!PopupList.ContainsKey(cs))
                    {
                        WPFHostControl fhc = new WPFHostControl(TMEMControl, new CameraPopup(TMEMControl.owningForm.Master, cs));
                        fhc.Header = ParseUtil.ToVisibleString(cs.HMIName, 24);
                        fhc.canMinimize = false;
                        PopupList[cs] = fhc;
                    }
                    PopupList[cs].SetLocation(TMEMControl.PointToClient(at.getDrawingPoint()), true);
                    PopupList[cs].Visible = !PopupList[cs].Visible;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Keys are copied to an array first because entries are removed during the loop; a removed
        /// popup is hidden here but not disposed.
        /// </summary>
        private void UpdatePopups()
        {
            lock (PopupList)
            {
                foreach (TISF.CameraSettings cs in PopupList.Keys.ToArray())
                {
                    if (!Settings.TISF.Cameras.Values.Contains(cs))
                    {
                        PopupList[cs].Visible = false;
                        PopupList.Remove(cs);
                    }
                }
            }
        }

        /// <summary>
        /// When ToString and HMIName are equal, the separate name line is collapsed and the header
        /// shows that text; otherwise the name line shows ToString and the header shows HMIName.
        /// </summary>
        private void UpdatePopup(TISF.CameraSettings cs, object o)
        {
            CameraPopup popup = o as CameraPopup;

            Visibility visibilityFlag = Visibility.Visible;
            if (popup == null)
                return;
            lock (PopupList)
            {
                if (cs.ToString() == cs.HMIName)
                {
                    popup.txtName.Visibility = Visibility.Collapsed;
                    if (PopupList.ContainsKey(cs))
                        PopupList[cs].Header = cs.ToString();
                }
                else
                {
                    popup.txtName.Visibility = Visibility.Visible;
                    popup.txtName.Text = cs.ToString();
                    if (PopupList.ContainsKey(cs))
                        PopupList[cs].Header = cs.HMIName.ToString();
                }
                popup.txtFWVS.Text = "???";
                popup.txtIPAddress.Text = cs.NetworkAddress.Addr;
                if ((cs.FirmwareVersion) != "")
                    popup.txtFWVS.Text = cs.FirmwareVersion;

                // A serial number of zero counts as no attachment, so the serial and sensor rows
                // are hidden and the attachment label is shown instead. Otherwise the loop does
                // not stop at the first hit: with several matching sensors, the last one's name
                // and unit are shown, and with none the earlier texts remain.
                if (cs.SerialNumberAsUInt32 != 0)
                {
                    foreach (TISF.SensorSettings ss in Settings.TISF.Sensors.Values)
                    {
                        if (ss.SerialNumberAsUInt32 == cs.SerialNumberAsUInt32)
                        {
                            popup.txtAttachedSensor.Text = ss.HMIName;
                            popup.txtAttachedSensorUnit.Text = ss.UnitType.ToString();
                        }
                    }

                    popup.txtSerialNo.Text = cs.SerialNumber;
                    visibilityFlag = Visibility.Visible;
                    popup.lblAttachementInfo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    visibilityFlag = Visibility.Collapsed;
                    popup.lblAttachementInfo.Visibility = Visibility.Visible;
                }

                popup.txtSerialNo.Visibility = visibilityFlag;
                popup.lblSerialNo.Visibility = visibilityFlag;
                popup.txtAttachedSensor.Visibility = visibilityFlag;
                popup.lblSensor.Visibility = visibilityFlag;
                popup.lblSensorUnitType.Visibility = visibilityFlag;
                popup.txtAttachedSensorUnit.Visibility = visibilityFlag; 

                // Marks the popup as current so Update skips it until the camera is invalidated.
                lock (AuxObjects)
                    AuxObjects.Add(cs);
            }


        }

        public bool GetPopupVisibility(TISF.CameraSettings cs)
        {
            if ((PopupList.ContainsKey(cs)) && (PopupList[cs].Visible))
                return true;
            else
                return false;
        }

        #region[Execute handling for HMI]
        /// <summary>
        /// Mouse event arguments extended with a requested action and a reaction, both Idle by
        /// default. The parameterless and action-only constructors use an empty mouse event with no
        /// button at 0,0.
        /// </summary>
        public class HMIExecutorData : MouseEventArgs
        {
            public enum Action { DisplayData, Idle };
            public Action action { get; set; }
            public Action reaction { get; set; }
            public HMIExecutorData(MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                this.action = this.reaction = Action.Idle;
            }
            public HMIExecutorData()
                : this(Action.Idle)
            { }

            public HMIExecutorData(Action a)
                : base(MouseButtons.None, 0, 0, 0, 0)
            {
                this.action = a;
                this.reaction = Action.Idle;
            }
        }

        /// <summary>
        /// Request to display data for the given sensor number; its action is DisplayData.
        /// </summary>
        public class HMIExecutorDisplayData : HMIExecutorData
        {
            public int sensorNr { get; set; }
            public DataToDisplayInInfoRect dataToDisplay { get; set; }

            public HMIExecutorDisplayData(int Nr, DataToDisplayInInfoRect dtd)
                : base(HMIExecutorData.Action.DisplayData)
            {
                this.sensorNr = Nr;
                this.dataToDisplay = dtd;
            }
        }

        public event HMIExecutionHandler Execute;
        /// <summary>
        /// Raises Execute only when a handler is attached.
        /// </summary>
        private void RequestExecute(MouseEventArgs args)
        {
            if (Execute != null)
                Execute(this, args);
        }
        #endregion
    }
}
