/*
 * Shows one clickable marker per camera in the TISF settings and turns clicks on a marker into
 * Select or Remove requests for Execute listeners. On each draw, UpdateControls places every
 * marker at its camera's world X/Y projected to the screen and gives the marker with id Selected
 * the SelectedState look. When AutoUpdate is on, it also adds markers for new cameras and drops
 * markers whose key is no longer valid. With SelectOnly set, the mouse-help popup omits the remove
 * gestures.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class CameraSelectProxy : BaseProxy
    {

        private DrawableProxy Cameras;
        private ControlPointSet cameraProxies = new ControlPointSet();
        
        public CameraSelectProxy(MDXTMEMControl master)
            : base(master)
        {
            Cameras = new DrawableProxy(cameraProxies);
            drawables.Add(Cameras);
            // Selected cameras are highlighted, the rest drawn normally, and the marker list
            // follows the settings unless AutoUpdate is turned off.
            SelectedState = ControlPoint.States.Highlighted;
            NormalState = ControlPoint.States.Normal;
            AutoUpdate = true;
        }

        public bool AutoUpdate { get; set; }

        public void AddCamera(int id)
        {
            ControlPoint cp = cameraProxies.getCP(id);
            // Duplicates and ids that TISF does not accept are ignored.
            if (null != cp || !tisf.validCameraKey(id))
            {
                return;
            }
            cp = new ControlPoint();
            // Spreads cameras over eight selector styles: for non-negative ids the value runs 1 to
            // 8, so id 10 gets 3 and id 18 gets 3 too.
            cp.useExtendedSelector = 1 + id % 8;
            cameraProxies.addCP(id, cp);
        }

        public void DelCamera(int id)
        {
            cameraProxies.removeCP(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// This int hides the inherited bool Selected, so inside this class Selected is the id of
        /// the highlighted camera.
        /// </summary>
        public int Selected { get; set; }

        public ControlPoint.States SelectedState { get; set; }
        public ControlPoint.States NormalState { get; set; }

        public void Reset()
        {
            cameraProxies.removeAll();
            TMEMControl.Invalidate();
        }

        public bool SelectOnly { get; set; }

        protected override void UpdateControls()
        {
            if (null == tisf)
                return;
            // Adding goes through AddCamera, so it applies the same validity check.
            if(AutoUpdate && null != tisf.Cameras)
            {
                foreach (int id in tisf.Cameras.Keys)
                {
                    ControlPoint cp = cameraProxies.getCP(id);
                    if (null == cp)
                    {
                        AddCamera(id);
                    }
                }
            }
            List<int> delCams = new List<int>();
            foreach (int id in cameraProxies.IDs)
            {
                // Only cameras with a valid key are repositioned; the others are collected for
                // removal.
                if (tisf.validCameraKey(id))
                {
                    ControlPoint cp = cameraProxies.getCP(id);
                    if (null != cp)
                    {
                        var tisfCam = tisf.Cameras[id];
                        var tisfpos = tisfCam.CameraPosition;
                        // Only X and Y of the camera position are projected, so the marker sits at
                        // its plan position, whatever its Z.
                        var dbgPt = TMEMControl.WorldToScreen(new System.Windows.Point(tisfpos.Position.X, tisfpos.Position.Y));
                        {
                            cp.state = (id == Selected) ? SelectedState : NormalState;
                            cp.point = new System.Windows.Point(dbgPt.X, dbgPt.Y);
                        }
                    }
                }
                else
                {
                    delCams.Add(id);
                }
            }
            // Removal happens after the loop, so the IDs being walked are not changed mid-loop.
            // With AutoUpdate off, invalid markers stay but are no longer repositioned.
            if (AutoUpdate)
            {
                foreach (int id in delCams)
                {
                    DelCamera(id);
                }
            }
        }

        private bool isOn(System.Drawing.Point at)
        {
            int hit = cameraProxies.getHit(new System.Windows.Point(at.X, at.Y), TMEMControl);
            return 0 <= hit;
        }

        public override bool MouseHelpActive { get { return true; } }
        public override IDictionary<string, string> HelpMouseDown(Point at)
        {
            // Returns no help when the pointer is not on a camera.
            if (!isOn(at))
            {
                return null;
            }
            var res = new Dictionary<string, string>() {
                { string.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click), Resources.MHelp_CameraSelect},
                { string.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseRight, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click), Resources.MHelp_CameraInfoBox},
            };
            if (!SelectOnly)
            {
                // The middle-click entry has empty text; it is only there to list the gesture.
                res[string.Format("{0} {1}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseMiddle, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Click)] = string.Empty;
                res[string.Format("{0} {1} {2}", SmartFrame.WPF.Controls.Properties.Resources.KeyStr_MouseLeft, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Ctrl, SmartFrame.WPF.Controls.Properties.Resources.KeyStr_Alt)] = Resources.MHelp_CameraRemove;
            }
            return res;
        }
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            if(isRemoveEvent(e))
            {
                // A remove-gesture release over a camera is consumed so the base does not also
                // handle it; the remove was already requested on mouse down.
                if (0 <= cameraProxies.getHit(new System.Windows.Point(e.X, e.Y), TMEMControl))
                {
                    return true;
                }
            }
            return base.HandleMouseUp(e);
        }
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            System.Windows.Point pt = new System.Windows.Point(e.X, e.Y);
            int hit = cameraProxies.getHit(pt, TMEMControl);
            // A press on empty space is left unhandled.
            if (0 > hit)
            {
                return false;
            }
            // The event carries the camera id of the hit node, not the raw hit index.
            Data args = new Data(cameraProxies.NodeFromHit(hit), e);
            if (isRemoveEvent(e))
            {
                args.action = Action.Remove;
            }
            else if (e.Button == MouseButtons.Left)
            {
                args.action = Action.Select;
            }
            else
            {
                // Other buttons, right click included, are left unhandled and no request is sent.
                return false;
            }
            RequestExecute(args);
            return true;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return base.HandleMouseDoubleClick(e);
            }
            // A left double click sends another Select, as a second press would.
            return HandleMouseDown(e);
        }

        public class Data : MouseEventArgs
        {
            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                // Listeners may set reaction; it starts as Idle.
                reaction = Action.Idle;
                key = id;
            }

            public Action action { get; set; }
            public int key { get; set; }
            public Action reaction { get; set; }
        }

        public enum Action
        {
            Select,
            Remove,
            Idle,
        }
    }
}
