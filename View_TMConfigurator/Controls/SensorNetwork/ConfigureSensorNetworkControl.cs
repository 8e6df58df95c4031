using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using DalraVio.Properties;
using SmartFrame.WPF.Controls;
using System.Threading;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    public partial class ConfigureSensorNetworkControl : ConfigureSensorNetworkProxy
    {
        private TMConfiguratorBaseForm tmConfigForm = null;

        private Thread t;
        internal Boolean bAcceptInCompatibleFWSW = false;
        internal Boolean bSWHWIncompatible = false;

        private HexTypeConverter HexConverter = new HexTypeConverter();

        /// <summary>
        /// The data shown in the info rects, indexed by sensor number.
        /// </summary>
        private List<DataToDisplayInInfoRect> dataToDisplay = new List<DataToDisplayInInfoRect>();

        /// <summary>
        /// Gets or sets the info rect controls, indexed by sensor key.
        /// </summary>
        private Dictionary<Int32, SensorInfoRectControl> SensorInfoRectControls { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is updating controls.
        /// This can be used differentiate between a fired event coming from the settings selection or by the user.
        /// </summary>
        /// <value>
        /// 	<c>True</c> if this instance is updating controls; otherwise, <c>false</c>.
        /// </value>
        private bool IsUpdatingControls { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureSensorNetworkControl"/> class.
        /// </summary>
        /// <param name="mdxConfigControl">The DirectX control.</param>
        public ConfigureSensorNetworkControl(MDXTMConfiguratorControl mdxConfigControl)
            : base(mdxConfigControl)
        {
            InitializeComponent();

            // The unit type combo box lists only the supported unit types. If that list is null or
            // empty, the default is SmartBBox.
            List<UnitType> unitTypes = SpecificSensorSettings.getSupportedUnitTypes();

            UnitType initUnitType = UnitType.SmartBBox;
            if ((null != unitTypes) && (0 < unitTypes.Count))
                initUnitType = unitTypes[0];
            try
            {
                // The selected sensor's stored unit type takes priority over the first supported
                // type. Any failure while reading the settings keeps the fallback value.
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                    initUnitType = mdxConfigControl.Settings.SensorSettings[SelectedKey].UnitType;
            }
            catch { }


            // Binding the data source can change the selection. The handler is attached only
            // afterwards, so binding does not write a unit type back into the settings.
            cbUnitType.DataSource = unitTypes;

            // SelectedItem is assigned only when the stored type is in the list. A type outside
            // the supported set leaves the combo box's own default selection.
            if (unitTypes.Contains(initUnitType))
                cbUnitType.SelectedItem = initUnitType;

            cbUnitType.SelectedIndexChanged += new EventHandler(OncbUnitTypeSelectedIndexChanged);

            // This records the unit the position boxes currently show. Later unit changes convert
            // from this value.
            this.LastUnit = this.unitOfLength;
            this.SensorInfoRectControls = new Dictionary<Int32, SensorInfoRectControl>();
        }

        /// <summary>
        /// Handles the Load event of the ConfigureSensorNetworkControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ConfigureSensorNetworkControl_Load(object sender, EventArgs e)
        {
            this.SetRectVisibility();
        }

        /// <summary>
        /// Gets or sets the last used unit of length.
        /// </summary>
        /// <value>
        /// The last unit.
        /// </value>
        private SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength LastUnit { get; set; }

        /// <summary>
        /// Notifies the unit of length changed.
        /// </summary>
        protected override void UnitOfLengthChanged()
        {
            // The base class updates first. Then the position boxes are converted from LastUnit to
            // the new unit.
            base.UnitOfLengthChanged();
            this.updateNUDs();
        }

        /// <summary>
        /// Updates the NUD controls with the new lenght value.
        /// </summary>
        private void updateNUDs()
        {
            // X and Y are converted from LastUnit to the current unitOfLength. LastUnit is then
            // updated, so a second call without a unit change leaves the values as they are.
            this.nudXPos.Value = (decimal)this.convertLengthValue((float)this.nudXPos.Value);
            this.nudYPos.Value = (decimal)this.convertLengthValue((float)this.nudYPos.Value);

            this.LastUnit = this.unitOfLength;
        }

        /// <summary>
        /// Converts the length value dependet on the stored old unit of length.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private float convertLengthValue(float value)
        {
            // The outer switch selects the previous unit and the inner switch selects the new
            // unit. Equal units return the value unchanged, and an unknown previous unit also
            // returns it unchanged. An unknown new unit falls through to 0.
            switch (this.LastUnit)
            {
                case TMConfiguratorSettings.UnitsOfLength.Meter:
                    switch (this.unitOfLength)
                    {
                        case TMConfiguratorSettings.UnitsOfLength.Meter:
                            return value;
                        case TMConfiguratorSettings.UnitsOfLength.Foot:
                            return value * 3.28084f;
                        case TMConfiguratorSettings.UnitsOfLength.Yard:
                            return value * 1.0936133f;
                    }
                    break;
                case TMConfiguratorSettings.UnitsOfLength.Foot:
                    switch (this.unitOfLength)
                    {
                        case TMConfiguratorSettings.UnitsOfLength.Meter:
                            return value * 0.3048f;
                        case TMConfiguratorSettings.UnitsOfLength.Foot:
                            return value;
                        case TMConfiguratorSettings.UnitsOfLength.Yard:
                            return value * 0.33333334f;
                    }
                    break;
                case TMConfiguratorSettings.UnitsOfLength.Yard:
                    switch (this.unitOfLength)
                    {
                        case TMConfiguratorSettings.UnitsOfLength.Meter:
                            return value * 0.9144f;
                        case TMConfiguratorSettings.UnitsOfLength.Foot:
                            return value * 3.0f;
                        case TMConfiguratorSettings.UnitsOfLength.Yard:
                            return value;
                    }
                    break;
                default:
                    return value;
            }
            return 0;
        }

        /// <summary>
        /// Updates all controls of the instance custom.
        /// </summary>
        protected override void UpdateAllControlsCustom()
        {

            // While this flag is set, handlers can tell that a change came from loading settings
            // rather than from the user. OnCoProcessorIDChanged and
            // OncbUnitTypeSelectedIndexChanged skip the CAN spec reload during that time.
            this.IsUpdatingControls = true;
            base.UpdateAllControlsCustom();

            SpecificSensorSettings sss = null;
            SensorNetworkSettingsPerSensor snspc = null;
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                sss = mdxConfigControl.Settings.SensorSettings[this.SelectedKey];
                snspc = mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings;

            }
            // Controls are filled only when the selected key exists and has network settings.
            // Otherwise they keep their previous values.
            if (null != snspc && null != sss)
            {
                UpdateNUDValue(this.nudXPos, snspc.XPos, this.numXPos_ValueChanged);
                UpdateNUDValue(this.nudYPos, snspc.YPos, this.numYPos_ValueChanged);
                // Orientation, bus and sensor ID are passed with false, while X and Y are not. X
                // and Y are the only length values shown in the selected unit.
                UpdateNUDValue(this.nudOri, snspc.XOri, this.numOri_ValueChanged, false);
                UpdateNUDValue(this.nudCANBus, snspc.BusNr, this.nudCANBus_ValueChanged, false);
                UpdateNUDValue(this.nudSensorID, sss.SensorID, this.nudDeviceID_ValueChanged, false);

                this.chkShowInfoBox.Checked = snspc.ShowSensorData;

                sss.SensorNetworkSettings = snspc;
                this.cbUnitType.SelectedItem = sss.UnitType;

                // The serial is shown as hex without a prefix, because the label "0x" sits next to
                // the box. Setting Text raises OnSerialNrTextChanged, which parses the hex back
                // into the settings.
                this.tbSerialNr.Text = sss.SerialNumber.ToString("X");
            }

            // Info rects live on the configuration form, so nothing is added or removed until
            // TMConfigForm is set.
            if (null != this.tmConfigForm)
            {
                foreach (SpecificSensorSettings device in this.mdxConfigControl.Settings.SensorSettings.Values)
                {
                    SensorNetworkSettingsPerSensor dss = device.SensorNetworkSettings;
                    if (null != dss)
                    {
                        // One info rect is created per sensor key and reused on later updates.
                        if (!this.SensorInfoRectControls.ContainsKey(device.Key))
                            this.SensorInfoRectControls.Add(device.Key, new SensorInfoRectControl());

                        SensorInfoRectControl di = this.SensorInfoRectControls[device.Key];

                        // In Tape mode the info rects are taken off the form. The handler is
                        // detached first, so the removal does not write a location back into the
                        // settings.
                        if (TMCMode == TMCModes.Tape)
                        {
                            if (this.tmConfigForm.Controls.Contains(di))
                            {
                                di.LocationChanged -= displayRect_LocationChanged;
                                this.tmConfigForm.Controls.Remove(di);
                            }
                        }
                        else
                        {
                            // A rect that has never been sized gets its default size before it is
                            // placed on the form.
                            if (di.Size.Width == 0 || di.Size.Height == 0)
                                di.SetDefaultSize();

                            if (!this.tmConfigForm.Controls.Contains(di))
                            {
                                // Show and Location come from the stored settings before
                                // LocationChanged is hooked up. Placing the rect therefore neither
                                // stores its location again nor raises UserChangedInfoRects.
                                di.Show = dss.ShowSensorData;
                                di.Location = dss.SensorInfoRectControlLocation;
                                this.tmConfigForm.Controls.Add(di);
                                // Child index 0 puts the info rect on top of the form's z-order,
                                // so it is drawn above the other controls.
                                this.tmConfigForm.Controls.SetChildIndex(di, 0);
                                di.LocationChanged += displayRect_LocationChanged;
                            }
                            // SensorPositions is indexed by SensorNr, so the header is updated
                            // only for sensor numbers the control reports as valid.
                            if (mdxConfigControl.isValidSensorPosition(device.SensorNr))
                            {
                                // The name is shown only in TOC mode; otherwise the header gets an
                                // empty string.
                                di.UpdateHeader(device.Key, TMCMode == TMCModes.Normal ||
                                                            TMCMode == TMCModes.Tape,
                                                mdxConfigControl.Settings.TOCMode
                                                    ? mdxConfigControl.SensorPositions[device.SensorNr].SensorName
                                                    : string.Empty);
                            }
                        }
                    }
                }
            }
            // The incompatibility prompt appears only while this panel is visible. After that the
            // accept flag suppresses it for good. The prompt runs on its own thread, so the flag
            // is set before the user answers.
            if (Visible && !bAcceptInCompatibleFWSW && bSWHWIncompatible)
            {
                AskForChangeSW();
                bAcceptInCompatibleFWSW = true; //Dont ask if user unchecked don't accept
            }

            this.IsUpdatingControls = false;
        }

        private void UpdateHelpLinesOfDisplayRects(Boolean show)
        {
            foreach (SensorInfoRectControl diRect in this.SensorInfoRectControls.Values)
            {
                diRect.UpdateHelpLines(show);
            }
        }

        /// <summary>
        /// Displays the rect_ location changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void displayRect_LocationChanged(object sender, EventArgs e)
        {
            // Listeners are told to redraw before the new location is stored.
            UpdateDrawing();

            if (sender is SensorInfoRectControl)
            {
                SensorInfoRectControl sender2 = (SensorInfoRectControl)sender;
                // The rect's SensorID matches the settings key given to UpdateHeader. The location
                // is stored in metres-independent pixels on that sensor's network settings.
                if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(sender2.SensorID))
                    this.mdxConfigControl.Settings.SensorSettings[sender2.SensorID].SensorNetworkSettings.SensorInfoRectControlLocation = sender2.Location;
            }
        }

        /// <summary>
        /// Triggered after the user changed the look of the info rects
        /// </summary>
        public event EventHandler UserChangedInfoRects;

        /// <summary>
        /// Updates the drawing.
        /// </summary>
        private void UpdateDrawing()
        {
            if (UserChangedInfoRects != null)
                UserChangedInfoRects(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the TM configuration form.
        /// </summary>
        /// <value>
        /// The TM configuration form.
        /// </value>
        public TMConfiguratorBaseForm TMConfigForm
        {
            get { return this.tmConfigForm; }
            set { this.tmConfigForm = value; }
        }

        /// <summary>
        /// Updates the lines and string custom.
        /// </summary>
        /// <param name="lineList">The line list.</param>
        /// <param name="stringList">The string list.</param>
        /// <param name="sensorKey">The sensor key.</param>
        public override void UpdateLinesAndStringCustom(ref List<Line2D> lineList, ref List<String2D> stringList, int sensorKey)
        {
            base.UpdateLinesAndStringCustom(ref lineList, ref stringList, sensorKey);
            // Help lines of the info rects are hidden on a normal redraw and shown only on a
            // help-line redraw.
            this.UpdateHelpLinesOfDisplayRects(false);
        }

        /// <summary>
        /// Updates the help lines and strings custom.
        /// </summary>
        /// <param name="lineList">The line list.</param>
        /// <param name="stringList">The string list.</param>
        public override void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
        {
            this.UpdateHelpLinesOfDisplayRects(true);
        }

        /// <summary>
        /// Handles the CheckedChanged event of the chkShowInfoRect control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void chkShowInfoRect_CheckedChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                // The stored flag is updated first. The rect's Show then mirrors it, and only
                // rects that already exist are affected.
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings.ShowSensorData = this.chkShowInfoBox.Checked;
                if (this.SensorInfoRectControls.ContainsKey(this.SelectedKey))
                {
                    this.SensorInfoRectControls[this.SelectedKey].Show = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings.ShowSensorData;
                }
            }
        }

        /// <summary>
        /// Triggered after the user changed the position of the detectors (incl. angle!).
        /// </summary>
        public event EventHandler UserChangedSensorPosition;

        /// <summary>
        /// Handles the ValueChanged event of the numXPos control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void numXPos_ValueChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                // The box shows the selected unit, but positions are always stored in metres.
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings.XPos = this.ConvertToMeter(Convert.ToSingle(this.nudXPos.Value));
                if (UserChangedSensorPosition != null)
                    UserChangedSensorPosition(sender, e);
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the numYPos control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void numYPos_ValueChanged(object sender, System.EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings.YPos = this.ConvertToMeter(Convert.ToSingle(this.nudYPos.Value));
                if (UserChangedSensorPosition != null)
                    UserChangedSensorPosition(sender, e);
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the numOri control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void numOri_ValueChanged(object sender, System.EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                // Orientation is stored as entered, in degrees. The box limits it to 0 to 360.
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorNetworkSettings.XOri = Convert.ToSingle(this.nudOri.Value);
                if (UserChangedSensorPosition != null)
                    UserChangedSensorPosition(sender, e);
            }
        }

        /// <summary>
        /// Shows the control for the used CAN bus
        /// </summary>
        /// <value>
        ///   <c>True</c> if [show CAN bus selection]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ShowCANBusSelection
        {
            set
            {
                this.ChangeVisibleStateOfShowCANBusSelection(value);
            }
        }

        public delegate void ChangeVisibleStateOfShowCANBusSelectionInvoked(Boolean show);
        private void ChangeVisibleStateOfShowCANBusSelection(Boolean show)
        {
            // The setter may be called off the UI thread. Invoke runs this same method again on
            // the thread that owns nudCANBus.
            if (this.nudCANBus.InvokeRequired)
            {
                this.nudCANBus.Invoke(new ChangeVisibleStateOfShowCANBusSelectionInvoked(ChangeVisibleStateOfShowCANBusSelection ), show);
            }
            else
                this.nudCANBus.Enabled = show;
        }

        /// <summary>
        /// Handles the ValueChanged event of the nudCANBus control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void nudCANBus_ValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
                {
                    // A bus change takes effect in the interpreter only after the CAN spec
                    // reloads.
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].BusNr = Convert.ToInt32(this.nudCANBus.Value);
                    TMConfigForm.ForceInterpreterToReloadCANSpec();
                }
            }
            catch (Exception exp)
            {
                // Failures are handled by ErrorManager so that the value change does not throw
                // into the UI.
                ErrorManager.Instance.HandleException(exp, SwitchLevel.Error, false);
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the nudDeviceID control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void nudDeviceID_ValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
                {
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SensorID = Convert.ToInt32(this.nudSensorID.Value);
                    // The sensor ID is part of what the CAN spec is built from, so it is reloaded
                    // here as well. The box limits the ID to 0 to 3.
                    this.TMConfigForm.ForceInterpreterToReloadCANSpec();
                }
            }
            catch (Exception exp)
            {
                ErrorManager.Instance.HandleException(exp, SwitchLevel.Error, false);
            }
        }

        /// <summary>
        /// Updates the content of the rect for the report interval
        /// </summary>
        /// <param name="p">Time between n and n+1</param>
        internal void UpdateReportInterval(float p)
        {
        }


        internal void SetRectVisibility()
        {
            foreach (SensorInfoRectControl di in this.SensorInfoRectControls.Values)
            {
                di.Visible = di.Show;
            }
        }


        /// <summary>
        /// The Update* methods below write into dataToDisplay under displayDataLock. They set
        /// doRedraw so that DoRedrawCustom picks up the new values.
        /// </summary>
        internal void UpdateCountDownValue(int sensorNr, Int32 countDownValue)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                // The seconds suffix is added here, so for example 5 is displayed as "5s".
                this.dataToDisplay[sensorNr].CountDownValue = countDownValue + "s";
            }
            this.doRedraw = true;
        }

        internal void UpdateFirmwareVersion(int sensorNr, String fwVersion)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                this.dataToDisplay[sensorNr].FWVersion = fwVersion;
            }
            this.doRedraw = true;
        }

        internal void UpdateSerialNumber(int sensorNr, int sensorKey, WPS_PDI_HW_TAG sensorData)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);

                // For example, SN 1234 and RF 7 give "1234 RF#7".
                this.dataToDisplay[sensorNr].SerialNo = string.Format("{0} RF#{1}", sensorData.SN, sensorData.hwRFSer);
            }
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
            {
                // For the selected sensor the text box is updated on the UI thread. Its
                // TextChanged handler then parses the hex into the settings. Other sensors get the
                // value written directly.
                if (sensorKey == this.SelectedKey)
                {
                    this.tbSerialNr.BeginInvoke((Action)(() => this.tbSerialNr.Text = sensorData.hwSer.ToString("X")));
                }
                else
                    this.mdxConfigControl.Settings.SensorSettings[sensorKey].SerialNumber = sensorData.hwSer;
            }
            this.doRedraw = true;
        }

        internal void UpdateModelNumber(int sensorNr, String modelNo)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                this.dataToDisplay[sensorNr].ModelNo = modelNo;
            }
            this.doRedraw = true;
        }

        internal void UpdateExpectedUnitType(int sensorNr, UnitType type)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                // Expected types are refreshed from the settings on every redraw of a visible
                // rect, so they do not request a redraw themselves.
                this.dataToDisplay[sensorNr].ExpectedUnitType = type;
            }
            // Don't doRedraw because this is  a combined setting. The Unit Type cannot be changed by the user.

        }

        internal void UpdateDetectedUnitType(int sensorNr, UnitType type)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                this.dataToDisplay[sensorNr].DetectedUnitType = type;
            }
            // Don't doRedraw because this is  a combined setting. The Unit Type cannot be changed by the user.
        }

        internal void UpdateExpectedBeamType(int sensorNr, SensorBeamTypes type)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                this.dataToDisplay[sensorNr].ExpectedBeamType = type;
            }
            // Dont doRedraw because this is  a combined setting. The Unit Type cannot be changed by the user.
        }

        internal void UpdateDetectedBeamType(int sensorNr, SensorBeamTypes type)
        {
            lock (displayDataLock)
            {
                this.EnsureDataToDisplaySize(sensorNr);
                this.dataToDisplay[sensorNr].DetectedBeamType = type;
            }
        }

        private void EnsureDataToDisplaySize(int size)
        {
            // The callers already hold displayDataLock. Locking again on the same thread is
            // allowed because Monitor locks are reentrant.
            lock (displayDataLock)
            {
                // The list grows until sensorNr is a valid index. For example, a count of 1 with
                // sensorNr 3 adds three entries, giving a count of 4.
                while (this.dataToDisplay.Count <= size)
                    this.dataToDisplay.Add(new DataToDisplayInInfoRect());
            }
        }

        /// <summary>
        /// Does the redraw custom.
        /// </summary>
        protected override void DoRedrawCustom()
        {
            try
            {
                Boolean atLeastOneVisible = false;
                foreach (SpecificSensorSettings device in this.mdxConfigControl.Settings.SensorSettings.Values)
                {
                    // Sensors without any reported data yet have no entry, so they are skipped.
                    if (device.SensorNr < this.dataToDisplay.Count)
                    {
                        // Only rects that are shown get their labels refreshed. The prompt below
                        // also depends on at least one of them being visible.
                        if (this.SensorInfoRectControls.ContainsKey(device.Key) && this.SensorInfoRectControls[device.Key].Visible)
                        {
                            atLeastOneVisible = true;
                            // These calls take displayDataLock again. The expected values are
                            // copied in before UpdateLabels reads the entry.
                            this.UpdateExpectedUnitType(device.SensorNr, device.UnitType);
                            this.UpdateExpectedBeamType(device.SensorNr, device.AlignmentSettings.AntennaType);
                            this.SensorInfoRectControls[device.Key].UpdateLabels(this.dataToDisplay[device.SensorNr]);
                        }
                    }
                }
                if (atLeastOneVisible && Visible && !bAcceptInCompatibleFWSW && bSWHWIncompatible)
                {
                    AskForChangeSW();
                    bAcceptInCompatibleFWSW = true; //Dont ask if user unchecked don't accept
                }
            }
            catch { } //Throw away
        }

        /// <summary>
        /// Raised when the user wants to update the fw and serial number of a sensor
        /// </summary>
        public event EventHandler UpdateFWandSerialNrRequest;

        /// <summary>
        /// Handles the Click event of the btnUpdate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (UpdateFWandSerialNrRequest != null)
                UpdateFWandSerialNrRequest(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the visual representation of the Coprocessor settings.
        /// </summary>
        /// <param name="sss">The new settings.</param>
        public override void SetCoProcessorSettings(SpecificSensorSettings sss)
        {
            if (sss == null)
                return;

            // The flag makes the nudCoProID change below store the value without forcing a CAN
            // spec reload. NumericUpDown throws if the ID lies outside its range of 52 to 55.
            this.IsUpdatingControls = true;
            this.ethernetControlWPF1.DeviceSettings = sss;            
            this.nudCoProID.Value = sss.CoProcessorID;
            this.IsUpdatingControls = false;
        }

        /// <summary>
        /// Shows or hide all controls that are only visible if we have multiple sensors.
        /// </summary>
        /// <param name="showControls">if set to <c>true</c> show controls.</param>
        internal void ShowOrHideMultipleSensorControls(bool showControls)
        {
            // Only the position group is toggled; the info and co-processor groups are not
            // affected.
            if (showControls)
                this.grpSensorPosition.Show();
            else
                this.grpSensorPosition.Hide();

            // Passing true invalidates the child controls as well, so the flow layout repaints
            // after the group is shown or hidden.
            this.Invalidate(true);
        }

        /// <summary>
        /// Shows or hides the coprocessor settings.
        /// </summary>
        public override void ShowOrHideCoProcessorSettings(bool show)
        {
            base.ShowOrHideCoProcessorSettings(show);

            if (show)
                this.grpCoProcessorSettings.Show();
            else
                this.grpCoProcessorSettings.Hide();
        }

        /// <summary>
        /// Add or removes the event handler from IsEthernetValidChanged.
        /// </summary>
        public event RoutedEventHandler IsEthernetValidChanged
        {
            // Subscribers attach directly to the hosted WPF Ethernet control, and this class keeps
            // no copy of the handler.
            add 
            { 
                this.ethernetControlWPF1.IsEthernetValidChanged += value; 
            }
            remove 
            { 
                this.ethernetControlWPF1.IsEthernetValidChanged -= value; 
            }
        }

        /// <summary>
        /// Called when the coprocessor ID changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnCoProcessorIDChanged(object sender, EventArgs e)
        {
            if (!this.MDXConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
                return;
            
            // The ID is always stored. Only the reload is skipped while the controls are being
            // filled from settings.
            this.MDXConfigControl.Settings.SensorSettings[this.SelectedKey].CoProcessorID = (int)this.nudCoProID.Value;

            if (!this.IsUpdatingControls)
                TMConfigForm.ForceInterpreterToReloadCANSpec();
        }

        /// <summary>
        /// Raises the <see cref="E:cbUnitType.SelectedIndexChanged"/> event.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> instance containing the event data.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OncbUnitTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
                return;

            // SelectedItem is a UnitType, because the data source is the list of supported unit
            // types.
            this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].UnitType = (UnitType)this.cbUnitType.SelectedItem;
            if (!this.IsUpdatingControls)
                this.TMConfigForm.ForceInterpreterToReloadCANSpec();
        }
        internal void AskForChangeSW()
        {
            // Each call starts a new thread, so the message box does not block the caller, which
            // may be the redraw path.
            t = new Thread(new ThreadStart(ThreadProcSafe));
            t.Start();
        }
        private void ThreadProcSafe()
        {
            ShowMessageBox();
        }
        private void ShowMessageBox()
        {
            // The dialog has a single OK button, so its result is not used. The incompatibility is
            // logged after the dialog closes.
            List<string> buttonTexts = new List<string>() { Resources.stringOK };
            WPF.Controls.MessageBox.Show(this.TMConfigForm, Resources.errNotCompatibleFW, Resources.stringChangeSoftwareVersion, buttonTexts, MessageBoxImage.Question);
            LogFileManager.Instance.WriteToLogFile(Resources.errNotCompatibleFW, SmartFrame.App.Manager.SwitchLevel.Warning);
        }
        /// <summary>
        /// Handles the TextChanged event of the tbSerialNr control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnSerialNrTextChanged(object sender, System.EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                // The text is parsed as hex into a UInt32. The box shows no "0x" prefix, because a
                // separate label supplies it.
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].SerialNumber = (UInt32) HexTypeConverter.ParseHexString(this.tbSerialNr.Text, null, typeof(UInt32));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls return without touching the already released
            // hosts.
            if (this.IsDisposed)
                return;

            if (disposing)
            {
                // DeviceSettings is cleared before the field is dropped, so the WPF control stops
                // referencing the sensor settings.
                if (this.ethernetControlWPF1 != null)
                {
                    this.ethernetControlWPF1.DeviceSettings = null;
                    this.ethernetControlWPF1 = null;
                }

                if (this.grpCoProcessorSettings != null &&
                   !this.grpCoProcessorSettings.IsDisposed)
                {
                    // The element host is taken out of the group here and disposed separately
                    // below.
                    this.grpCoProcessorSettings.Controls.Remove(customElementHost1);
                    this.grpCoProcessorSettings = null;
                }

                if (this.flowLayoutPanel1 != null && !this.flowLayoutPanel1.IsDisposed)
                {
                    this.flowLayoutPanel1 = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }

            // This runs whether or not disposing is true. The SizeChanged handler is rebuilt by
            // name against customElementHost1. The name must match a method on CustomElementHost,
            // otherwise CreateDelegate throws.
            FrameworkElement element = this.customElementHost1.Child as FrameworkElement;
            if (element != null)
            {
                SizeChangedEventHandler method = (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), this.customElementHost1, "childFrameworkElement_SizeChanged");
                element.SizeChanged -= method;
            }

            try
            {
                // The child and parent are cleared before Dispose, so the WPF element is released
                // from the host first.
                if (!this.customElementHost1.IsDisposed)
                {
                    this.customElementHost1.Child = null;
                    this.customElementHost1.Parent = null;
                    this.customElementHost1.Dispose();
                    this.customElementHost1 = null;
                }

                // The base Dispose runs inside the same try block, so an exception from the host
                // teardown also skips it.
                base.Dispose(disposing);
            }
            catch
            {

            }
        }

    }
}
