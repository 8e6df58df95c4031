/*
 * Draws each sensor's name label in the 3D view and keeps a per-sensor list of info data
 * (countdown, firmware and interface version, serial and model number, clock, temperature).
 * Incoming CAN messages, a background status batch and temperature events fill that list in.
 * Update runs on the render thread: it adds labels for sensors without one, drops popups of
 * removed sensors and registers SensorContext and dataToDisplay in AuxObjects when they are
 * absent. Registering dataToDisplay pushes its data into visible popups and raises Execute once
 * per sensor. dataToDisplay, PopupList, SensorContext and AuxObjects are locked on themselves
 * because writers run on other threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media.Media3D;

using mdx = Microsoft.DirectX;
using d3d = Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.Windows.Controls;

using SmartFrame.Generic.Interfaces;
using SmartFrame.WPF.Controls;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Runtime.Remoting.Channels;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using WPFHostControl = SmartFrame.Modules.View.TMEMConfigurator.ContextMenus.WPFHostControl;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Renderer for sensors that also acts as an IHMIExecutor: it hands per-sensor display data to
    /// subscribers of Execute.
    /// </summary>
    internal class SensorRenderer : RenderControlTMEM, SmartFrame.Generic.Interfaces.IHMIExecutor
    {
        /// <summary>
        /// Mouse event arguments carrying a requested action and a reaction; both start as Idle
        /// unless the action is given.
        /// </summary>
        public class HMIExecutorData:MouseEventArgs
        {
            public enum Action { DisplayData, Idle };

            /// <summary>
            /// Copies button, click count, position and wheel delta from the given mouse event, so
            /// the request keeps the mouse state that caused it.
            /// </summary>
            public HMIExecutorData(MouseEventArgs ma):base(ma.Button, ma.Clicks, ma.X, ma.Y, ma.Delta)
            {
                action = Action.Idle;
                reaction = Action.Idle;
            }

            public HMIExecutorData() : this(Action.Idle)
            {
            }

            /// <summary>
            /// A request not tied to the mouse: no button, zero clicks, position and delta; only
            /// the action is set.
            /// </summary>
            public HMIExecutorData(Action a) : base(System.Windows.Forms.MouseButtons.None, 0, 0, 0, 0)
            {
                action = a;
                reaction = Action.Idle;
            }

            public Action action { get; set; }
            public Action reaction { get; set; }
        }
        /// <summary>
        /// DisplayData request carrying a sensor number and that sensor's info data;
        /// UpdateDataDisplay raises one per sensor.
        /// </summary>
        public class HMIExecutorDisplayData : HMIExecutorData 
        {
            public HMIExecutorDisplayData(int Nr, DataToDisplayInInfoRect dtd) : base(Action.DisplayData)
            {
                sensorNr = Nr;
                dataToDisplay = dtd;
            }
            public int sensorNr { get; set; } = 0;
            public DataToDisplayInInfoRect dataToDisplay { get; set; } = null;
        }

        static char[] timeSplitChars = new char[] { ':' };
        static char[] timeTrim0Chars = new char[] { '0' };
        /// <summary>
        /// Turns an antenna number into a SensorBeamTypes value in UpdateFWandSNrBGW.
        /// </summary>
        internal static BeamTypeConverter beamConverter = new BeamTypeConverter();
        /// <summary>
        /// Filled lazily by ensureSensorStatus from the owning form's master; stays null until that
        /// master exists.
        /// </summary>
        SensorStatusProxy SensorStatus = null;

        /// <summary>
        /// Indexed by SensorNr and grown with empty entries on demand. The list also serves as its
        /// own lock object and as the key registered in AuxObjects.
        /// </summary>
        List<DataToDisplayInInfoRect> dataToDisplay = new List<DataToDisplayInInfoRect>();
        /// <summary>
        /// One WPF popup host per sensor settings object, created on first show and reused on later
        /// toggles.
        /// </summary>
        Dictionary<TISF.SensorSettings, WPFHostControl> PopupList = new Dictionary<TISF.SensorSettings, WPFHostControl>();

        /// <summary>
        /// Sensor data built per sensor Key by UpdateSensorContext; each value is disposed when the
        /// renderer is disposed.
        /// </summary>
        public Dictionary<Int32, TISF.SensorCompleteData> SensorContext = new Dictionary<int, SensorCompleteData>();
        public Dictionary<Int32, TISF.SensorCompleteData> SensorLoadContext = new Dictionary<int, SensorCompleteData>();

        /// <summary>
        /// Creates the renderer
        /// </summary>
        /// <param name="master">MDXTMEMControl</param>
        public SensorRenderer(MDXTMEMControl master) : base(master)
        {
            // Temperature updates arrive through this singleton event; Dispose removes the handler
            // again.
            CompassUpdater.Instance.SensorModCtrlDataChanged +=
                Instance_SensorModCtrlDataChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // Returns at once when disposedValue is already set, so the cleanup below does not run
            // twice.
            if (disposedValue) return;

            if (disposing)
            {
                // Detaching first stops temperature events from writing into a list that is about
                // to be cleared and set to null.
                CompassUpdater.Instance.SensorModCtrlDataChanged -=
                    Instance_SensorModCtrlDataChanged;
                if (dataToDisplay != null) dataToDisplay.Clear();
                dataToDisplay = null;

                if (PopupList != null)
                {
                    // Each popup host is disposed before the dictionary is emptied, so no host
                    // outlives the renderer.
                    foreach (var p in PopupList.Values) p.Dispose();
                    PopupList.Clear();
                    PopupList = null;
                }

                if (SensorContext != null)
                {
                    foreach (var p in SensorContext.Values) p.Dispose();
                    SensorContext.Clear();
                    SensorContext = null;
                }

                if (SensorLoadContext != null)
                {
                    foreach (var p in SensorLoadContext.Values) p.Dispose();
                    SensorLoadContext.Clear();
                    SensorLoadContext = null;
                }
                SensorStatus = null;
            }

            // Base disposal runs whether or not managed cleanup happened above.
            base.Dispose(disposing);
        }

        public override void Update()
        {
            base.Update();

            // Sensor status is refreshed only once the proxy has been found; before that this step
            // is skipped.
            if (ensureSensorStatus())
            {
                SensorStatus.updateStatus();
            }

            // StrinObjectList needs locking, since the BGW are inserting values on different threads as this thread
            // SensorStatus is already thread safe, so it doesn't need locking
            lock (tisf.Sensors) foreach (TISF.SensorSettings s in tisf.Sensors.Values)
                {
                    // Draws a label only for sensors that have no drawn object yet, so existing
                    // labels are not rebuilt each frame.
                    if (!hasObject(s)) Update(s);
                }

            UpdatePopups();

            // ObjectsToDraw is lock protected by RenderControl within each method on its own. Not around all list items.
            // AuxObjects need locking though
            lock (AuxObjects)
            {
                // this should not happen later on, so don't use fancy locks
                if (!AuxObjects.Contains(SensorContext))
                {
                    // Rebuilt whenever SensorContext is missing from AuxObjects, so removing it
                    // from there causes a rebuild on the next Update.
                    UpdateSensorContext();
                }

                if (!AuxObjects.Contains(dataToDisplay))
                {
                    // The same holds for dataToDisplay: when it is absent, its data is pushed to
                    // popups and Execute subscribers and it is registered again.
                    UpdateDataDisplay();
                }
            }
        }

        /// <summary>
        /// Event, if children need state update after CANDataPointNew.
        /// This routine addresses sensors tracking objects.
        /// </summary>
        /// <param name="message">Sensor, which tracks objects</param>
        /// <param name="ident">CANDataPointNew.CANMessageIdentifier</param>
        internal void HandleTrackedObjects(Sensor message, uint ident)
        {
        }
        
        /// <summary>
        /// Sets the real-time clock text for the sensor with number 0 on the message's bus; other
        /// sensor numbers are not addressed here.
        /// </summary>
        internal void HandleInstantStatistics(SmartFrame.Basic.CANSpec.Sensor message, uint ident)
        {
            if (message == null || message.ControlSignals == null) return;

            TISF.SensorSettings s = tisf.Sensor(0, message.BusNr);
            if (s == null) return;

            try
            {
                // GSF sometimes sends it's UTC as days count from 1970 in UTC
                // check for smaller one to make convert between the two works properly
                // Assuming there is data from before: System year = DateTime value year**
                long sec = Convert.ToInt64(InterpretedCANData.GetSignalValue(message.ControlSignals, "Seconds"));
                DateTime d = DateTime.UtcNow;
                // Values below ten days (864000 s) are taken as seconds since today's UTC
                // midnight: sec = 3600 gives today 01:00 UTC, which is then converted to seconds
                // since UTCStart. Larger values already count from UTCStart.
                if (sec < TimeSpan.FromDays(10).TotalSeconds)
                {
                    d = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0, DateTimeKind.Utc);
                    d += TimeSpan.FromSeconds(sec);
                    sec = (long)(d - DateTimeUtil.UTCStart).TotalSeconds;
                }
                d = DateTimeUtil.UTCStart + TimeSpan.FromSeconds(sec);
                // The entry is written only if it already exists; this method never grows
                // dataToDisplay. Any conversion error is swallowed by the empty catch below.
                if (dataToDisplay.Count > s.SensorNr)
                {
                    dataToDisplay[s.SensorNr].RTC = d.ToLocalTime().ToString("yyyy.MM.dd HH:mm");
                    Invalidate(dataToDisplay);
                }
            }
            catch { }
        }

        /// <summary>
        /// Event, if children need state update after CANDataPointNew.
        /// This routine addresses corresponding DataToDisplay items
        /// </summary>
        /// <param name="sensor">Sensor, which sends the information</param>
        internal void UpdateInfoRects(Sensor sensor )
        {
            if (sensor == null || sensor.ControlSignals == null) return;

            // The sensor number comes from the control signals via the two signal names; the
            // settings are then looked up by number and bus, and unknown sensors are ignored.
            var Nr = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u4_SensorNetwork_ID", "Device_ID"));
            TISF.SensorSettings s = tisf.Sensor(Nr, sensor.BusNr);
            if (s == null) return;

            switch ((InterpretationTypes)sensor.InterpretationType)
            {
                case InterpretationTypes.InstantaenousMeasure:
                    // A missing countdown signal becomes -1, which is displayed as "-1s".
                    int c = Convert.ToInt32( InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u12_Countdown") ?? -1);
                    UpdateCountDownValue(s.SensorNr, c);
                    break;

                case InterpretationTypes.TM_ConfigurationCounter: case InterpretationTypes.TM_SensorStatusContinuous:
                    int cd = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Interval_countdown") ?? -1);
                    UpdateCountDownValue(s.SensorNr, cd);
                    break;
                    
                case InterpretationTypes.TM_SW_TAG:
                    Update_TM_SW_TAG(sensor, s);
                    break;

                case InterpretationTypes.WPS_PDI_TM_HW_TAG:
                    Update_WPS_PDI_TM_HW_TAG(sensor, s.Key, s.SensorNr);
                    break;
            }
        }

        /// <summary>
        /// Parses the message into a hardware tag and forwards the raw source to the master control
        /// under the sensor key. It then shows serial and model number.
        /// </summary>
        private void Update_WPS_PDI_TM_HW_TAG(IGetValue source, int sKey, int sensorNr)
        {
            if (source == null) return;
            var SensorData = new WPS_PDI_HW_TAG();
            SensorData.Update(source);
            TMEMControl.Master?.Update(sKey, source, ulong.MaxValue);
            Update_WPS_PDI_TM_HW_TAG(SensorData, sensorNr);
        }

        private void Update_WPS_PDI_TM_HW_TAG(WPS_PDI_HW_TAG SensorData, int sensorNr)
        {
            // Tags with hwSer 0 are skipped. SensorModelFull must hold at least 17 characters,
            // since Substring(0, 17) throws otherwise.
            if (SensorData is null || SensorData.hwSer == 0) return;
            UpdateSerialNumber(sensorNr, SensorData.SN);
            UpdateModelNumber(sensorNr, SensorData.SensorModelFull.Substring(0, 17));
        }

        private void Update_TM_SW_TAG(IGetValue source, TISF.SensorSettings s)
        {
            if (source == null) return;
            // The firmware tag's SMVersion is set before Update(source) runs, so the parsed data
            // can rely on it.
            var SWData = new FIRMWARE_TAG();

            //just forward FW version stored to SM proper API
            var fullData = TMEMControl.getSensorData(s.Key);
            // For SM v2, SMVersion 12 gives major 1 and minor 2, so the stored value is 1 + 2/100
            // = 1.02. Otherwise major is 1 and minor is the raw value: 5 gives 1.05.
            double majorVersion = fullData.IsSMv2 ? Math.Floor(fullData.SMVersion / 10.0) : 1;
            double minorVersion = fullData.IsSMv2 ? fullData.SMVersion - 10 * majorVersion : fullData.SMVersion;

            //major/minor version are homogenous at this point: 1.02 toString shows 1.02 --> 1.0.2
            SWData.SMVersion = majorVersion + (minorVersion / 100);
            
            SWData.Update(source);
            TMEMControl.Master?.Update(s.Key, source, ulong.MaxValue);
            Update_TM_SW_TAG(SWData, s);
        }

        private void Update_TM_SW_TAG(FIRMWARE_TAG SWData, TISF.SensorSettings s)
        {
            // Tags that have not been initialized by parsing leave the display unchanged.
            if (SWData == null || !SWData.IsInitialized) return;

            // Firmware text is built from the unit and sensor type in the settings, not from the
            // type field inside the tag.
            UpdateIfcVersion(s.SensorNr, SWData.IFCVersion());
            //SWData.sensorType is present, but we cannot be sure its average, performance, or safety. So use internal
            UpdateFirmwareVersion(s.SensorNr, SWData.FWVersion(s.UnitType, s.SensorType));

            //provide this interface, to hand it to controls
            UpdateSensorStatus(s.SensorNr, SWData);
        }

        /// <summary>
        /// o is either a hardware tag or a firmware tag. The cast that does not match gives null,
        /// and that overload then returns early.
        /// </summary>
        private void Update_SensorHMIData(object o, TISF.SensorSettings s)
        {
            Update_WPS_PDI_TM_HW_TAG(o as WPS_PDI_HW_TAG, s.SensorNr);
            Update_TM_SW_TAG(o as FIRMWARE_TAG, s);
        }

        /// <summary>
        /// Starts a background status batch for the given sensors; null or inactive entries are
        /// dropped.
        /// </summary>
        internal void UpdateFWandSerialNr(params TISF.SensorSettings[] sList)
        {
            // check if updates are necessary
            List<Object> sensorsToUpdate = new List<Object>();
            foreach (TISF.SensorSettings s in sList)
            {
                if (s?.IsActive == true) sensorsToUpdate.Add(s);
            }

            // With no active sensor left, no background work is started.
            if ( !sensorsToUpdate.Any()) return;

            BGWArguments args = new BGWArguments(new BGWDelegate[0],
                new BGWDelegateArguments(sensorsToUpdate.ToArray()));

            // The batch has no per-step delegates; the work is done in UpdateFWandSNrBGW, run as
            // the final batch with the sensor list as context.
            args.OnFinalBatch = UpdateFWandSNrBGW;

            TMEMControl.owningForm.Master.BBGW.Run(args);
        }

        /// <summary>
        /// Builds a single label at the sensor position, with its HMI name, the configured sensor
        /// color and size 8, and records the sensor in StringObjects under lock.
        /// </summary>
        public void Update(TISF.SensorSettings s)
        {
            List<String2D> StringObject = new List<String2D>();
            String2D strObj = new String2D(LineTypes.Sensor, new PointF((float)s.Position.X, (float)s.Position.Y),
                s.HMIName, Settings.SensorColor, 8);
            StringObject.Add(strObj);
            RenderControl.UpdateStrings(s, StringObject);

            lock (StringObjects)
            {
                StringObjects.Add(s);
            }
        }

        /// <summary>
        /// Copies region and configuration from the firmware tag into the first sensor whose
        /// SensorNr matches. The search stops there even if no status object is found.
        /// </summary>
        internal void UpdateSensorStatus(int sensorNr, FIRMWARE_TAG SWData)
        {
            if (SWData is null) return;

            foreach (TISF.SensorSettings s in tisf.Sensors.Values)
            {
                if (s.SensorNr == sensorNr)
                {
                    var snsStat = TMEMControl.owningForm?.Master?.SensorStatusProxy?.getSensorStatus(s.Key);
                    if (snsStat is null) break;

                    snsStat.SensorConfiguredForRegion = SWData.SensorConfiguredForRegion;
                    snsStat.FWConfiguration = SWData.configuration;
                    break;
                }
            }
        }

        internal void UpdateCountDownValue(int sensorNr, int countDownValue)
        {
            // Grows the list up to the index: with 2 entries and sensorNr 4, three empty entries
            // are added (indices 2, 3, 4). The other Update* setters below do the same.
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr) dataToDisplay.Add(new DataToDisplayInInfoRect());
                // The countdown is stored as text with a seconds suffix: 30 becomes "30s".
                dataToDisplay[sensorNr].CountDownValue = countDownValue.ToString() + "s";
            }
            Invalidate(dataToDisplay);
        }

        internal void UpdateFirmwareVersion(int sensorNr, string fwVersion)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr) dataToDisplay.Add(new DataToDisplayInInfoRect());
                dataToDisplay[sensorNr].FWVersion = fwVersion;
            }
            Invalidate(dataToDisplay);
        }

        internal void UpdateIfcVersion(int sensorNr, string ifcVersion)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr) dataToDisplay.Add(new DataToDisplayInInfoRect());
                dataToDisplay[sensorNr].InterfaceVersion = ifcVersion;
            }
            Invalidate(dataToDisplay);
        }

        internal void UpdateSerialNumber(int sensorNr, string serialNumber)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr) dataToDisplay.Add(new DataToDisplayInInfoRect());
                dataToDisplay[sensorNr].SerialNo = serialNumber;
            }
            Invalidate(dataToDisplay);
        }

        internal void UpdateModelNumber(int sensorNr, string modelNo)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr) dataToDisplay.Add(new DataToDisplayInInfoRect());
                dataToDisplay[sensorNr].ModelNo = modelNo;
            }
            Invalidate(dataToDisplay);
        }

        internal void UpdateDynamicData2Display(int sensorNr, string temperature)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr)
                    dataToDisplay.Add(new DataToDisplayInInfoRect());
                dataToDisplay[sensorNr].Temperature = temperature;
            }
            Invalidate(dataToDisplay);
        }

        /// <summary>
        /// Only requests a redraw of the info data; no values change.
        /// </summary>
        internal void UpdateAuxData()
        {
            Invalidate(dataToDisplay);
        }


        /// <summary>
        /// Expression-bodied property: each access builds new template objects. The InterfaceID set
        /// per sensor in UpdateFWandSNrBGW therefore never reaches another sensor's templates.
        /// </summary>
        private static List<StatusBatchHelper.RequestTemplate> templatesPDI => new List<StatusBatchHelper.RequestTemplate>{
                        new StatusBatchHelper.RequestTemplate( InterpretationTypes.TMHardwareInfo,
                            StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMHardwareInfo )),
                        new StatusBatchHelper.RequestTemplate( InterpretationTypes.CountDown,
                            StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.ConfigurationCounter )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMSensorStatus )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMSensorStatusContinuous )
                        ),
                    };

        /// <summary>
        /// Request set for software information: the countdown request combines the update masks of
        /// several status and tag types, and a second request covers TMCommon.
        /// </summary>
        private static List<StatusBatchHelper.RequestTemplate> templatesSWInfo => new List<StatusBatchHelper.RequestTemplate>{
                        new StatusBatchHelper.RequestTemplate( InterpretationTypes.CountDown,
                            StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMSensorStatus )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMSensorStatusContinuous )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMSensorSW_TAG )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.GVIFSoftwareTag )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.SMCommonSoftwareTag )
                            | StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.SoftwareTag )
                        ),
                        new StatusBatchHelper.RequestTemplate( InterpretationTypes.TMCommon,
                            StatusBatchHelper.GetDefaultUpdateMask( InterpretationTypes.TMCommon )),
                    };

        /// <summary>
        /// Runs on the background worker. For each active sensor it queues two status objects, a
        /// hardware tag with the PDI templates and a firmware tag with the software-info templates.
        /// Both are keyed by the object and mapped back to the sensor. It then hands all of them to
        /// UpdateDeviceParameter and afterwards shows the results.
        /// </summary>
        internal String UpdateFWandSNrBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Settings == null || Context == null) return String.Empty;
            
            var sensors = Context.Sensors;
            if (sensors.Count == 0) return String.Empty;

            var newTMStatus = new Dictionary<IUpdateByIGetValue, Tuple<IDeviceSWInfo, ICollection<StatusBatchHelper.RequestTemplate>>>();
            var tmToDisp = new Dictionary<Object, TISF.SensorSettings>();

            try
            {
                foreach (TISF.SensorSettings s in sensors)
                {
                    if (!s.IsActive) continue;
                    var prox = Master.GetDeviceProxy(s.Key);
                    var SWInfoThere = prox?.SWInfo();

                    //this one is available after first retry limit logic run
                    var SwInfoHere = SWInfoThere ?? Master.tisfBatchHelper.CreateDeviceInfo(s.Key);

                    //so one of these takes this TM must be known to DataPro, getting easier
                    IUpdateByIGetValue SensorData = new WPS_PDI_HW_TAG();

                    //template list update may depend on data from proxy
                    var templates = new List<StatusBatchHelper.RequestTemplate>(templatesPDI);
                    if (prox != null)
                    {
                        // With a proxy, every template is addressed to the interface the device
                        // reports, and the hardware tag is primed from the proxy's current status.
                        foreach (var it in templates) it.InterfaceID = (SMSInterfaceUtils.InterfaceID)SwInfoHere.UserIfcID.Value;
                        (SensorData as WPS_PDI_HW_TAG).Update(prox?.TMStatus());
                    }

                    newTMStatus[SensorData] = new Tuple<IDeviceSWInfo, ICollection<StatusBatchHelper.RequestTemplate>>(SwInfoHere, templates);
                    tmToDisp[SensorData] = s;

                    var phData = SensorData as WPS_PDI_HW_TAG;

                    templates = new List<StatusBatchHelper.RequestTemplate>(templatesSWInfo);
                    if (prox != null)
                    {
                        foreach (var it in templates) it.InterfaceID = (SMSInterfaceUtils.InterfaceID)SwInfoHere.UserIfcID.Value;
                    }

                    // SensorData is reused for the firmware tag; phData still refers to the
                    // hardware tag created above.
                    SensorData = new FIRMWARE_TAG();
                    var tagData = SensorData as FIRMWARE_TAG;
                    {
                        tagData.Update(prox?.TMStatus(), prox?.SWInfo());
                        if (prox != null && SensorData is FIRMWARE_TAG)
                        {
                            // For a TM4HR_S2 unit whose configuration is a lite version, the
                            // antenna is set to 74 and the beam type is derived from it through
                            // beamConverter.
                            if (phData.unitType == UnitType.TM4HR_S2 && SensorFrequencyUtil.IsT48liteVersion(tagData.configuration))
                            {
                                phData.antenna = 74;
                                tagData.BeamType = (SensorBeamTypes)beamConverter.ConvertFrom(phData.antenna);
                            }
                        }
                        //insert new request list to overwrite
                        newTMStatus[SensorData] = new Tuple<IDeviceSWInfo, ICollection<StatusBatchHelper.RequestTemplate>>(SwInfoHere, templates);
                        tmToDisp[SensorData] = s;
                    }
                }

                // All sensors go to the status helper in one call, after every entry has been
                // collected.
                TMEMControl.Master.StatusHelper.UpdateDeviceParameter(Master, newTMStatus, 500);
            }
            catch { }

            // Runs even after an exception in the loop above: the entries collected up to that
            // point are still pushed to the display.
            foreach (var it in tmToDisp.Keys) Update_SensorHMIData(it, tmToDisp[it]);
            return String.Empty;
        }
        /// <summary>
        /// Under the dataToDisplay lock, refreshes each visible popup whose sensor has an entry and
        /// raises Execute for every sensor with data. It then registers the list in AuxObjects, so
        /// Update skips it until it is removed again.
        /// </summary>
        private void UpdateDataDisplay()
        {
            lock (dataToDisplay)
            {
                try
                {
                    // Popups are refreshed only when visible and only when an entry exists for
                    // their SensorNr; errors in any popup are swallowed for the whole pass.
                    lock (PopupList) foreach (TISF.SensorSettings s in PopupList.Keys)
                            if (s.SensorNr < dataToDisplay.Count && PopupList[s].Visible) UpdatePopup(s, PopupList[s].Host.Child);

                    if (Execute != null) foreach (TISF.SensorSettings s in tisf.Sensors.Values)
                            if (s.SensorNr < dataToDisplay.Count) RequestExecute(new HMIExecutorDisplayData(s.SensorNr, dataToDisplay[s.SensorNr]));
                }
                catch { }
            }
            lock (AuxObjects) AuxObjects.Add(dataToDisplay);
        }

        private void UpdateSensorContext()
        {
            lock (SensorContext)
            {
                // Cleared and rebuilt from the current sensors, so sensors removed from the
                // settings drop out of the context.
                SensorContext.Clear();
                foreach (TISF.SensorSettings s in tisf.Sensors.Values)
                {
                    SensorContext[s.Key] = TMEMControl.Master.createSensorData(s, TMEMControl.lanesRenderer);
                }
            }
            lock (AuxObjects) AuxObjects.Add(SensorContext);
        }

        /// <summary>
        /// A TISFSettings change prunes popups first. Then exactly one branch runs: color change,
        /// change in the sensor dictionary, or change of a single sensor.
        /// </summary>
        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("TISFSettings"))
            {
                UpdatePopups();
            }
            if (e.PropertyName.Equals(nameof(Settings.SensorColor)))
            {
                foreach (TISF.SensorSettings s in tisf.Sensors.Values)
                {
                    // Invalidating every sensor forces its label to be redrawn with the new color.
                    Invalidate(s);
                }
            }
            else if (sender is ObservableDictionary<Int32, TISF.SensorSettings>)
            {
                Invalidate(SensorContext);
            }
            else if (sender is TISF.SensorSettings)
            {
                TISF.SensorSettings s = sender as TISF.SensorSettings;
                if (e.PropertyName.Equals(TISFSettings.PropertySensorAttached))
                {
                    // Attaching a sensor synchronizes it with the control first; only then are
                    // listeners told that it is attached and synchronized.
                    TISFSettings.SynchronizeSensor(TMEMControl, tisf, s.Key, true);
                    TMEMControl.NotifyPropertyChanged(sender, TISFSettings.PropertySensorAttachedAndSync);
                }
                else if (e.PropertyName.Equals(nameof(TISF.SensorSettings.HMIName)) && PopupList.ContainsKey(s))
                {
                    // A rename updates the popup header at once, shortened by
                    // ParseUtil.ToVisibleString with length 25.
                    PopupList[s].Header = ParseUtil.ToVisibleString(s.HMIName, 25);
                }
            }
        }

        private void Instance_SensorModCtrlDataChanged(object sender, SensorModCtrlDataEventArgs e)
        {
            // Only valid sensor keys are used; the temperature is shown with one decimal, so 23.46
            // becomes "23.5".
            if (tisf != null && tisf.validSensorKey(e.SensorKey)) UpdateDynamicData2Display(tisf.Sensors[e.SensorKey].SensorNr, 
                e.Temperature.ToString("F1"));
        }

        /// <summary>
        /// Opens a popup that does not exist yet, hides it for an inactive sensor, and otherwise
        /// toggles its visibility.
        /// </summary>
        internal void SwapPopup(TISF.SensorSettings s, System.Windows.Point at)
        {
            lock (PopupList)
            {
                if (!PopupList.ContainsKey(s))
                {
                    ShowPopup(s, at);
                    return;
                }

                if (s == null || !s.IsActive)
                {
                    PopupList[s].Visible = false;
                    return;
                }

                // Before an existing popup is shown again, a fresh firmware and serial-number
                // batch is started so its data is current.
                if (!PopupList[s].Visible) UpdateFWandSerialNr(s);

                PopupList[s].Visible = !PopupList[s].Visible;
            }
        }

        internal void ShowPopup(TISF.SensorSettings s, System.Windows.Point at)
        {
            // Inactive sensors get no popup. The data batch is started even when the popup is
            // already visible.
            if (!s.IsActive) return;
            UpdateFWandSerialNr(s);
            try
            {
                lock (PopupList)
                {
                    if (!PopupList.ContainsKey(s))
                    {
                        // The host wraps a SensorPopup for this sensor, gets a header of up to 24
                        // visible characters and cannot be minimized.
                        WPFHostControl whc = new WPFHostControl(TMEMControl,
                            new SensorPopup(TMEMControl.owningForm.Master, s));
                        whc.Header = ParseUtil.ToVisibleString(s.HMIName, 24);
                        whc.canMinimize = false;

                        PopupList[s] = whc;
                    }

                    // A popup that is already visible keeps its place; it is not moved to the new
                    // point.
                    if (PopupList[s].Visible) return;
                    Invalidate(dataToDisplay);
                    // The WPF point is turned into a drawing point and then into client
                    // coordinates of the render control before placing the popup.
                    PopupList[s].SetLocation(((System.Windows.Forms.Control)TMEMControl).PointToClient(PointCalc.getDrawingPoint(at)), true);
                    PopupList[s].Visible = true;
                }
            }
            catch { }
        }
        /// <summary>
        /// Hides and removes popups whose sensor is no longer in the settings.
        /// </summary>
        private void UpdatePopups()
        {
            lock (PopupList)
            {
                // Iterates over a copy of the keys, since removing from the dictionary while
                // enumerating its keys would throw.
                foreach (TISF.SensorSettings s in PopupList.Keys.ToArray())
                {
                    if (!tisf.Sensors.Values.Contains(s))
                    {
                        PopupList[s].Visible = false;
                        PopupList.Remove(s);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a SensorPopup with the sensor's data; other content types are ignored.
        /// </summary>
        private void UpdatePopup(TISF.SensorSettings s, object o)
        {
            if (o is SensorPopup)
            {
                lock (PopupList)
                {
                    SensorPopup sp = o as SensorPopup;
                    // The name line is hidden when ToString already equals the HMI name; otherwise
                    // it shows ToString.
                    if (s.ToString() == s.HMIName)
                        sp.txtName.Visibility = System.Windows.Visibility.Collapsed;
                    else     
                        sp.txtName.Text = s.ToString();
                    // Without an entry for this SensorNr, only the name is updated.
                    if (dataToDisplay.Count <= s.SensorNr) return;
                    DataToDisplayInInfoRect dataDisp = dataToDisplay[s.SensorNr];
                    sp.txtNextUpdate.Text = dataDisp.CountDownValue;
                    sp.txtFirmwareVersion.Text = dataDisp.FWVersion;
                    sp.txtInterfaceVersion.Text = dataDisp.InterfaceVersion;
                    sp.txtSerialNo.Text = dataDisp.SerialNo;
                    sp.txtModel.Text = dataDisp.ModelNo;
                    sp.txtRTC.Text = dataDisp.RTC;
                    sp.txtSensorTemp.Text = dataDisp.Temperature;

                    // Pitch and roll show "not available" when no status exists for the key. They
                    // stay unchanged when the status proxy itself is missing.
                    sp.UpdateConnection();

                    if (ensureSensorStatus())
                    {
                        var sstat = SensorStatus.getSensorStatus(s.Key);
                        if (sstat == null)
                        {
                            sp.txtSensorPitch.Text = Properties.Resources.str_NotAvailable;
                            sp.txtSensorRoll.Text = Properties.Resources.str_NotAvailable;
                            return;
                        }
                                        
                        // Actual elevation and roll are shown in degrees through the shared angle
                        // converter.
                        sp.txtSensorPitch.Text = SmartFrame.Util.HMIUnitConverter.angleConverterDeg.ConvertToString(sstat.ElevationActual.Deg);
                        sp.txtSensorRoll.Text = SmartFrame.Util.HMIUnitConverter.angleConverterDeg.ConvertToString(sstat.RollActual.Deg);
                    }
                }
            }
        }

        /// <summary>
        /// True only if a popup exists for the sensor and is visible; the dictionary is read
        /// without taking its lock.
        /// </summary>
        public bool GetPopupVisibility(TISF.SensorSettings s)
        {
            if (PopupList.ContainsKey(s))
                if (PopupList[s].Visible)
                    return true;
            return false;
        }

        /// <summary>
        /// Caches the status proxy once the owning form's master exists; returns whether a proxy is
        /// available now.
        /// </summary>
        private bool ensureSensorStatus()
        {
            if (SensorStatus == null)
            {
                if (TMEMControl?.owningForm?.Master != null)
                {
                    SensorStatus = TMEMControl.owningForm.Master.SensorStatusProxy;
                }
            }
            return (SensorStatus != null);
        }

        #region ----- HMI runtime data exchange -----
        public event HMIExecutionHandler Execute;

        /// <summary>
        /// Raises Execute with this renderer as sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        private void RequestExecute(MouseEventArgs args)
        {
            if (Execute != null)
            {
                var a = Execute;
                a(this, args);
            }
        }

        #endregion
    }
}
