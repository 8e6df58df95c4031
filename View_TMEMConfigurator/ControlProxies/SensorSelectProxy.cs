#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using DrawablesProxy = SmartFrame.Generic.ControlProxies.DrawableProxy;
using Point = System.Windows.Point;

#endregion

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// class <code>TMEMConfigurator.ControlProxies</code> for handling proxys in software.
    /// <semantics>Provides class TMEMConfigurator.ControlProxies for handling proxys in software.</semantics>
    /// </summary>
    public class SensorSelectProxy : BaseProxy
    {
        #region TMEMConfigurator.ControlProxies.Data

        /// <summary>
        /// class TMEMConfigurator.ControlProxies.Data for SensorSelect
        /// <semantics>Provides TMEMConfigurator.ControlProxies.Data for SensorSelect </semantics>
        /// </summary>
        public class Data : MouseEventArgs
        {
            /// <summary>
            /// The key is the sensor id the action applies to. No reaction is asked for until the
            /// handler sets one.
            /// </summary>
            public Data(int id, MouseEventArgs ma) : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                reaction = Action.Idle;
                key = id;
            }

            public Action action { get; set; }
            public int key { get; set; }
            public Action reaction { get; set; }
        }

        #endregion

        #region TMEMConfigurator.ControlProxies.Action

        /// <summary>
        /// enum TMEMConfigurator.ControlProxies.Action for SensorSelectProxy
        /// <semantics>Provides TMEMConfigurator.ControlProxies.Action for SensorSelectProxy </semantics>
        /// </summary>
        public enum Action
        {
            Select,
            Remove,
            Idle
        };

        #endregion

        #region constructors

        /// <summary>
        /// constructor SensorSelectProxy
        /// </summary>
        public SensorSelectProxy(MDXTMEMControl master) : base(master)
        {
            // Selection only works on the control points in sensorProxies; the drawable shows the
            // same set.
            Sensors = new DrawablesProxy(sensorProxies);
            drawables.Add(Sensors);
            SelectedState = ControlPoint.States.MouseOver;
            // The states are chosen so that unselected sensors are drawn one state above Hover and
            // the selected one at Hover.
            NormalState = ControlPoint.States.MouseOver+1;
            AutoUpdate = true;
        }

        #endregion

        #region public methods

        /// <summary>
        /// if activated the proxy will add every arriving/existing sensor
        /// for selection purposes and will update the position and remove
        /// the sensor if it vanishes. 
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// this adds the sensor to the proxy
        /// </summary>
        /// <param name="id"></param>
        public void AddSensor(int id)
        {
            // Duplicate ids and ids that TISF does not accept are ignored, so AddSensor can be
            // called again without harm.
            if ((null != sensorProxies.getCP(id)) || !TMEMControl.Settings.TISF.validSensorKey(id))
            {
                return;
            }

            // The selector look repeats every 8 ids. Example: id 9 gives 1 + 1 = 2.
            sensorProxies.addCP(id, new ControlPoint {useExtendedSelector = 1 + (id % 8)});
        }
        
        /// <summary>
        /// this removes the sensor from the proxy
        /// </summary>
        /// <param name="id"></param>
        public void DelSensor(int id)
        {
            sensorProxies.removeCP(id);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// this is the selected sensor id
        /// </summary>
        public int Selected { get; set; }

        /// <summary>
        /// this is the state of the selected sensor
        /// </summary>
        public ControlPoint.States SelectedState { get; set; }
        
        /// <summary>
        /// this is the state of the unselected sensors
        /// </summary>
        public ControlPoint.States NormalState { get; set; }

        /// <summary>
        /// this clears all sensors from the proxy
        /// </summary>
        public void Reset()
        {
            sensorProxies.removeAll();
            TMEMControl.Invalidate();
        }

        public bool SelectOnly { get; set; }
        #endregion

        #region properties

        /// <summary>
        /// this is the drawable of the sensor proxies
        /// </summary>
        private DrawablesProxy Sensors;

        /// <summary>
        /// this holds the proxies of the sensors
        /// </summary>
        private ControlPointSet sensorProxies = new ControlPointSet();

        #endregion

        #region private methods

        /// <summary>
        /// this method is called to update the drawables before drawing is done
        /// </summary>
        protected override void UpdateControls()
        {
            // Before a control is attached there is nothing to place.
            if (null == TMEMControl)
            {
                return;
            }

            if (AutoUpdate)
            {
                if (null != TMEMControl?.Settings?.TISF?.Sensors)
                {
                    // Only sensors with no control point are added, so points that already exist
                    // keep their state.
                    foreach (var s in TMEMControl.Settings.TISF.Sensors.Keys)
                    {
                        if (null == sensorProxies.getCP(s))
                        {
                            AddSensor(s);
                        }
                    }
                }
            }

            var remove = new List<int>();
            foreach (var s in sensorProxies.IDs)
            {
                // only if the sensor has not vanished will we update it
                if (TMEMControl.Settings.TISF.validSensorKey(s))
                {
                    var cp = sensorProxies.getCP(s);
                    if (null != cp)
                    {
                        var newPos =
                            TMEMControl.WorldToScreen(new Point(TMEMControl.Settings.TISF.Sensors[s].Position.X,
                                TMEMControl.Settings.TISF.Sensors[s].Position.Y));
                        // Selected ids are compared here on every update, so changing Selected
                        // takes effect on the next draw.
                        cp.state = s == Selected ? SelectedState : NormalState;
                        cp.point = new Point(newPos.X, newPos.Y);
                    }
                }
                else
                {
                    // Removal is collected first and done after the loop, so sensorProxies.IDs is
                    // not changed while it is being enumerated.
                    remove.Add(s);
                }
            }

            // Vanished sensors are dropped only with AutoUpdate; otherwise their points stay where
            // they were last placed.
            if (AutoUpdate)
            {
                foreach (var r in remove)
                {
                    DelSensor(r);
                }
            }
        }

        #region virtual

        /// <summary>
        /// this helper just returns if the click is within a sensor proxy
        /// </summary>
        /// <param name="at"></param>
        /// <returns></returns>
        private bool isOn(System.Drawing.Point at)
        {
            var id = sensorProxies.getHit(new Point(at.X, at.Y), TMEMControl);
            return (0 <= id);
        }

        public override bool MouseHelpActive => true;

        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            if (!isOn(at))
            {
                return null;
            }

            var re = new Dictionary<string, string>
            {
                [$"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Click}"] =
                    Resources.MHelp_SensorSelect,
                [$"{WPF.Controls.Properties.Resources.KeyStr_MouseRight} {WPF.Controls.Properties.Resources.KeyStr_Click}"] =
                    Resources.MHelp_SensorInfoBox
            };
            // The middle-click entry gets an empty text, and the Ctrl+Alt remove hint is shown
            // only when removing is allowed.
            if (!SelectOnly)
            {
                re[$"{WPF.Controls.Properties.Resources.KeyStr_MouseMiddle} {WPF.Controls.Properties.Resources.KeyStr_Click}"] = string.Empty;
                re[
                        $"{WPF.Controls.Properties.Resources.KeyStr_MouseLeft} {WPF.Controls.Properties.Resources.KeyStr_Ctrl} {WPF.Controls.Properties.Resources.KeyStr_Alt}"] =
                    Resources.MHelp_SensorRemove;
            }

            return re;
        }

        /// <summary>
        /// the mouse up is, if it is a remove event, just canceled and the gui silent does nothing.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            // Swallows the release of a remove gesture made over a sensor, so the base never sees
            // it. Other releases go to the base.
            return ((isRemoveEvent(e)) && (0 <= sensorProxies.getHit(new Point(e.X, e.Y), TMEMControl))) || base.HandleMouseUp(e);
        }
        /// <summary>
        /// the mouse down event is transformend into a select or remove event
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            var p = new Point(e.X, e.Y);
            var idx = sensorProxies.getHit(p, TMEMControl);
            if (0 > idx)
            {
                return false;
            }

            var data = new Data(sensorProxies.NodeFromHit(idx), e); // will be immediatly captured if not working
            // The remove gesture is checked before the left button, so a left click that also
            // counts as remove is sent as Remove and not as Select.
            if (!SelectOnly && isRemoveEvent(e))
            {
                data.action = Action.Remove;
            }
            else if (e.Button == MouseButtons.Left)
            {
                data.action = Action.Select;
            }
            else
            {
                return false;
            }

            RequestExecute(data); // send after Mouse down as it is an immediate action!
            return true;
        }

        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return base.HandleMouseDoubleClick(e);
            }

            // A left double click is handled as a second press, sending Select again.
            return HandleMouseDown(e);
        }

        #endregion

        #endregion
    }
}
