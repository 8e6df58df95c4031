/*
 * Draws each TMIB as a coloured outline labelled with its HMI name, keeps at most one popup window
 * per TMIB, and pushes per-device address and serial data to those popups and to Execute
 * subscribers. Update draws every TMIB that hasObject does not report as drawn, keyed by the
 * settings object, and registers it in LineObjects and StringObjects. It then drops popups whose
 * TMIB has left tisf.TMIBs and refreshes the data display while the dataToDisplay array is not
 * registered. Opening a popup through SwapPopup or ShowPopup starts a background firmware and
 * serial load and invalidates dataToDisplay, so the next Update pushes fresh values into the
 * popup. The four dataToDisplay slots are indexed by DeviceID minus the character '0'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;
using System.ComponentModel;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using WPFHostControl = SmartFrame.Modules.View.TMEMConfigurator.ContextMenus.WPFHostControl;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class TMIBRenderer : RenderControlTMEM
    {
        /// <summary>
        /// Created in ShowPopup and pruned in UpdatePopups once its TMIB leaves tisf.TMIBs;
        /// ShowPopup, UpdatePopups and UpdateDataDisplay all lock this dictionary before touching
        /// it.
        /// </summary>
        Dictionary<TMIBSettings, WPFHostControl> PopupList = new Dictionary<TMIBSettings, WPFHostControl>();
        /// <summary>
        /// Slot index is DeviceID minus '0', so IDs '0' to '3' map to slots 0 to 3 and any other ID
        /// is skipped. The array object doubles as the cache key for hasObject, Invalidate and
        /// AuxObjects.
        /// </summary>
        DataToDisplayInTMIBInfoRect[] dataToDisplay = new DataToDisplayInTMIBInfoRect[4];

        public TMIBRenderer(MDXTMEMControl master)
            : base(master)
        {
            for (int i = 0; i < dataToDisplay.Length; i++)
            {
                // Every slot starts with the undefined clock value, which UpdateDataDisplay copies
                // into popups until RTC is assigned.
                dataToDisplay[i] = new DataToDisplayInTMIBInfoRect() { RTC = TMIBPopup.undefinedRTC };
            }
        }


        /// <summary>
        /// Guarded by disposedValue so the popup hosts are disposed only once; the base cleanup
        /// runs after the dictionary is emptied.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            if (disposing)
            {
                dataToDisplay = null;
                if (PopupList != null)
                {
                    foreach (WPFHostControl w in PopupList.Values)
                        w.Dispose();
                    PopupList.Clear();
                    PopupList = null;
                }
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Order matters: TMIBs are drawn first, then stale popups are pruned so UpdateDataDisplay
        /// only touches live entries. The display refresh runs once per invalidation, because
        /// UpdateDataDisplay adds dataToDisplay to AuxObjects.
        /// </summary>
        public override void Update()
        {
            foreach (TMIBSettings ts in tisf.TMIBs.Values)
                Update(ts);

            UpdatePopups();
            base.Update();

            if (!hasObject(dataToDisplay))
                UpdateDataDisplay();

        }

        /// <summary>
        /// Skips null TMIBs and those hasObject already reports as drawn; the geometry is rebuilt
        /// only after the TMIB is invalidated.
        /// </summary>
        private void Update(TMIBSettings tmib)
        {
            if (tmib == null || hasObject(tmib))
                return;

            Color c = Settings.getTMIBColor(tmib);

            // unit_v is (0,2) and unit_u is (-2,0), so subtracting unit_u moves toward +X. With
            // the position at (0,0), the five thick lines run
            // (0,0)→(2,-4)→(4,-4)→(4,4)→(2,4)→(0,0): an outline whose tip sits on the position.
            Vector unit_v = new Vector(0, 2);
            Vector unit_u = new Vector(-2, 0);

            List<Line2D> lineList = new List<Line2D>();
            lineList.Add(new Line2D(LineTypes.TMIB, PointCalc.getPointF(tmib.Position), PointCalc.getPointF(tmib.Position - unit_u - 2 * unit_v), c) { Width = 3 });
            lineList.Add(new Line2D(LineTypes.TMIB, PointCalc.getPointF(tmib.Position - unit_u - 2 * unit_v), PointCalc.getPointF(tmib.Position - 2 * unit_u - 2 * unit_v), c) { Width = 3 });
            lineList.Add(new Line2D(LineTypes.TMIB, PointCalc.getPointF(tmib.Position - 2 * unit_u - 2 * unit_v), PointCalc.getPointF(tmib.Position - 2 * unit_u + 2 * unit_v), c) { Width = 3 });
            lineList.Add(new Line2D(LineTypes.TMIB, PointCalc.getPointF(tmib.Position - 2 * unit_u + 2 * unit_v), PointCalc.getPointF(tmib.Position - unit_u + 2 * unit_v), c) { Width = 3 });
            lineList.Add(new Line2D(LineTypes.TMIB, PointCalc.getPointF(tmib.Position), PointCalc.getPointF(tmib.Position - unit_u + 2 * unit_v), c) { Width = 3 });

            // Four thin stubs leave the far edge at x=4 and reach x=5, at y offsets -3, -1, 1 and
            // 3 (multiples of 1.5 and 0.5 of unit_v).
            lineList.Add(new Line2D(LineTypes.TMIB,    PointCalc.getPointF(tmib.Position - 2 * unit_u - 1.5 * unit_v),
                                                            PointCalc.getPointF(tmib.Position - 2.5 * unit_u - 1.5 * unit_v), c));
            lineList.Add(new Line2D(LineTypes.TMIB,    PointCalc.getPointF(tmib.Position - 2 * unit_u - 0.5 * unit_v),
                                                            PointCalc.getPointF(tmib.Position - 2.5 * unit_u - 0.5 * unit_v), c));
            lineList.Add(new Line2D(LineTypes.TMIB,    PointCalc.getPointF(tmib.Position - 2 * unit_u + 0.5 * unit_v),
                                                            PointCalc.getPointF(tmib.Position - 2.5 * unit_u + 0.5 * unit_v), c));
            lineList.Add(new Line2D(LineTypes.TMIB,    PointCalc.getPointF(tmib.Position - 2 * unit_u + 1.5 * unit_v),
                                                            PointCalc.getPointF(tmib.Position - 2.5 * unit_u + 1.5 * unit_v), c));


            List<String2D> strList = new List<String2D>();
            // The name is placed at (0,-1) relative to the tip, because 0.5 × unit_v is (0,1).
            PointF tisfPos = PointCalc.getPointF(tmib.Position - unit_v * 0.5);
            strList.Add(new String2D(LineTypes.TMIB, tisfPos, tmib.HMIName, c));


            // Both lists are stored under the TMIB object itself, so Invalidate(tmib) addresses
            // this TMIB's geometry and label together.
            RenderControl.UpdateStrings(tmib, strList);
            RenderControl.UpdateLines(tmib, lineList);

            lock (LineObjects)
            {
                LineObjects.Add(tmib);
            }

            lock (StringObjects)
            {
                StringObjects.Add(tmib);
            }

        }


        /// <summary>
        /// With no popup yet, ShowPopup creates and shows one, unless the TMIB is inactive. An
        /// existing popup is hidden for an inactive TMIB; otherwise its visibility toggles. A fresh
        /// firmware and serial load is requested before showing, and the popup clock is reset once
        /// the popup is visible.
        /// </summary>
        internal void SwapPopup(TMIBSettings ts, System.Windows.Point at)
        {
            if (!PopupList.ContainsKey(ts))
                ShowPopup(ts, at);
            else if (ts == null || !ts.IsActive)
                PopupList[ts].Visible = false;
            else
            {
                if (!PopupList[ts].Visible)
                    UpdateFWandSerialNr(ts);
                PopupList[ts].Visible = !PopupList[ts].Visible;
                if (PopupList[ts].Visible && PopupList[ts].Host.Child is TMIBPopup)
                    ((TMIBPopup)PopupList[ts].Host.Child).resetRTC();
            }

        }

        /// <summary>
        /// Inactive TMIBs never get a popup. The background load is queued before the popup is
        /// created. A popup that is already visible keeps its position, because the method returns
        /// before SetLocation. Exceptions are swallowed, so a failed popup leaves the caller
        /// unaffected.
        /// </summary>
        internal void ShowPopup(TMIBSettings ts, System.Windows.Point at)
        {
            if (!ts.IsActive)
                return;

            UpdateFWandSerialNr(ts);

            try
            {
                lock (PopupList)
                {
                    if (!PopupList.ContainsKey(ts))
                    {

                        WPFHostControl wpfPopup = new WPFHostControl(TMEMControl, new TMIBPopup(ts, TMEMControl));
                        // The header is the HMI name passed through ParseUtil.ToVisibleString with
                        // a limit of 25.
                        wpfPopup.Header = SmartFrame.Basic.ParseUtil.ToVisibleString(ts.HMIName, 25) as String;
                        wpfPopup.canMinimize = false;
                        PopupList[ts] = wpfPopup;
                    }

                    if (PopupList[ts].Visible)
                        return;

                    // Drops the cached display data so the next Update runs UpdateDataDisplay and
                    // fills the new popup.
                    Invalidate(dataToDisplay);

                    // The WPF point is converted to a drawing point and then into TMEMControl
                    // client coordinates before placing the popup.
                    PopupList[ts].SetLocation(TMEMControl.PointToClient(PointCalc.getDrawingPoint(at)), true);
                    PopupList[ts].Visible = true;
                }
            }
            catch
            {
            }
        }

        private void UpdatePopups()
        {
            lock (PopupList)
            {
                // Iterates a snapshot of the keys because entries are removed inside the loop;
                // each popup is hidden before its entry is dropped.
                foreach (TMIBSettings ts in PopupList.Keys.ToArray())
                {
                    if (!tisf.TMIBs.Values.Contains(ts))
                    {
                        PopupList[ts].Visible = false;
                        PopupList.Remove(ts);
                    }
                }
            }
        }

        /// <summary>
        /// Locks dataToDisplay before PopupList. For each popup hosting a TMIBPopup, the addresses
        /// and serial number are written into both the device slot and the popup, while RTC only
        /// flows from slot to popup. updateTMIBState runs even when the slot index is out of range.
        /// Execute subscribers then get one DisplayData request per TMIB with a valid slot,
        /// including TMIBs without an open popup.
        /// </summary>
        private void UpdateDataDisplay()
        {
            try
            {
                lock (dataToDisplay)
                {
                    lock (PopupList)
                    {
                        foreach (KeyValuePair<TMIBSettings, WPFHostControl> e in PopupList)
                        {
                            TMIBPopup t = e.Value.Host.Child as TMIBPopup;
                            if (t != null)
                            {
                                // DeviceID is handled as a digit character code: '2' (code 50)
                                // minus '0' (48) gives slot 2, while '7' gives 7, which the range
                                // check rejects.
                                int index = Convert.ToInt32(e.Key.DeviceID) - '0';

                                if (0 <= index && index < dataToDisplay.Length)
                                {
                                    t.RTC = dataToDisplay[index].RTC;
                                    t.IP = dataToDisplay[index].IP = String.Format("{0}/{1}", e.Key.NetworkAddress.AsIPAddress, e.Key.Path);
                                    t.SDLCIP = dataToDisplay[index].IPSDLC = e.Key.SDLCNetworkSDLCIP.ToString();
                                    t.SDLCComHubIP = dataToDisplay[index].IPForSDLC = e.Key.SDLCNetworkComHubIP.ToString();
                                    t.SDLCSubnet = dataToDisplay[index].SubnetSDLC = e.Key.SubnetMaskSDLC.ToString();
                                    t.SDLCGateway = dataToDisplay[index].GatewaySDLC = e.Key.GatewaySDLC.ToString();
                                    t.SerialNo = dataToDisplay[index].SerialNr = e.Key.SerialNumberAsUint;
                                }
                                t.updateTMIBState();
                            }

                        }
                    }

                    if (Execute != null)
                        foreach (TMIBSettings t in tisf.TMIBs.Values)
                        {
                            int index = t.DeviceID - '0';
                            if (0 <= index && index < dataToDisplay.Length)
                                RequestExecute(new HMIExecutorDisplayData(t.DeviceID, dataToDisplay[index]));
                        }
                }
            }
            catch
            {
            }

            // Sits outside the try, so even a refresh that threw is marked done and is not retried
            // until dataToDisplay is invalidated.
            lock (AuxObjects)
            {
                AuxObjects.Add(dataToDisplay);
            }
        }


        /// <summary>
        /// True only when a popup exists for this TMIB and is currently visible.
        /// </summary>
        public bool GetPopupVisibility(TMIBSettings t)
        {
            if (PopupList.ContainsKey(t) && PopupList[t].Visible)
                return true;

            return false;
        }

        /// <summary>
        /// A MouseEventArgs subclass, so it can travel through RequestExecute and the Execute
        /// event. action names the requested step and reaction defaults to Idle. The mouse-based
        /// constructor copies button, clicks, position and delta and leaves both Idle.
        /// </summary>
        public class HMIExecutorData : MouseEventArgs
        {
            public enum Action { DisplayData, Idle };
            public HMIExecutorData(MouseEventArgs ma)
                : base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                action = reaction = Action.Idle;
            }

            public HMIExecutorData() : this(Action.Idle)
            {
            }

            public HMIExecutorData(Action a)
                : base(MouseButtons.None, 0, 0, 0, 0)
            {
                action = a;
                reaction = Action.Idle;
            }

            public Action action { get; set; }
            public Action reaction { get; set; }
        }

        /// <summary>
        /// Carries the DisplayData action together with the device ID and the slot object itself;
        /// since it is a reference, receivers see any later writes to that slot.
        /// </summary>
        public class HMIExecutorDisplayData : HMIExecutorData
        {
            public HMIExecutorDisplayData(int id, DataToDisplayInTMIBInfoRect dtd)
                : base(Action.DisplayData)
            {
                DeviceID = id;
                dataToDisplay = dtd;
            }

            public int DeviceID { get; set; }
            public DataToDisplayInTMIBInfoRect dataToDisplay { get; set; }
        }

        public event HMIExecutionHandler Execute = null;

        private void RequestExecute(MouseEventArgs args)
        {
            if (Execute != null)
                Execute(this, args);
        }

        /// <summary>
        /// An IsActive change on a TMIB redraws it. TISF or NEMA activation changes prune popups.
        /// ComHub colour changes on the configurator settings redraw every TMIB, since their colour
        /// comes from getTMIBColor, and then repaint. A "TMIB" or "HMIName" change from any other
        /// sender refreshes the data display at once.
        /// </summary>
        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (sender is TMIBSettings && e.IsProperty("IsActive"))
                Invalidate(sender);
            if (e.IsProperty("TISFSettings", "NemaTS1Active", "NemaTS2Active"))
                UpdatePopups();

            if (sender is TMEMConfiguratorSettings)
            {
                if (e.IsProperty("ColorComHub_1", "ColorComHub_2", "ColorComHub_3", "ColorComHub_4"))
                {
                    foreach (TMIBSettings t in tisf.TMIBs.Values)
                        Invalidate(t);
                    RenderControl.Invalidate();
                }

            }
            else if (e.IsProperty("TMIB", "HMIName"))
            {
                UpdateDataDisplay();
            }

        }

        /// <summary>
        /// Keeps only non-null, active TMIBs and returns when none remain. Otherwise it runs one
        /// background batch on the master's BBGW: the fill delegate receives all kept TMIBs, and
        /// the get delegate runs as the final step.
        /// </summary>
        internal void UpdateFWandSerialNr(params TMIBSettings[] tList)
        {
            List<object> tmibList = new List<object>();
            foreach (TMIBSettings t in tList)
            {
                if (t?.IsActive == true)
                    tmibList.Add(t);
            }
            if (!tmibList.Any())
                return;
            BGWArguments bbgw = new BGWArguments(new[] { new BGWDelegate(TISFBatchHelper.LoadComHubIDFillBGW) },
                                                     new BGWDelegateArguments(tmibList.ToArray()));
            bbgw.OnFinalBatch = new BGWDelegate(TISFBatchHelper.LoadComHubIDGetBGW);
            TMEMControl.Master.BBGW.Run(bbgw);
        }


    }

}
