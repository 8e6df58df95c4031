/*
 * Draws interpreted radar CAN data as targets in a 3D drive view and turns viewer input into
 * settings changes and camera moves. UpdateSensorList walks the sensor list and hands each
 * accepted sensor to UpdateTargetsOfSensor. That method parses each target's signals into reused
 * TargetToDraw entries, resolving class, anchor, speed and world position. InitChannels and
 * InitMotionChannels pick vehicle-motion and lane signals by name prefix, and UpdateChannelData
 * converts their latest values into settings on each redraw. The Settings object is the shared
 * state behind all of it, so it must be assigned before InitForm, redraws or any handler that
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.App.Settings;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.App.Manager.Helper;
using Microsoft.DirectX;
using SmartFrame.App.Module.View;
using SmartFrame.App.Forms;
using System.Threading.Tasks;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.DataPro.UMRR.Helper;
using DisplayType = SmartFrame.App.Settings.Module.View.DisplayTypes;


namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class TargetDrawForm : App.View.SmartFrameForm

    {
        /// <summary>
        /// Exposes the designer-created 3D control so other modules can reach it.
        /// </summary>
        public DriveViewMDXControl viewControl
        {
            get
            {
                return driveViewControl;
            }
        }

        /// <summary>
        /// Sink for commands this view emits, such as the switch raised by a target double click;
        /// it must be assigned before that event can fire.
        /// </summary>
        public App.Module.IO.TDataSource<App.Module.IO.SFCommand> CommandOutput { get; set; }

        /// <summary>
        /// Step passed to Zoom by the plus and minus buttons, positive to zoom one way and negative
        /// the other.
        /// </summary>
        private const float moveDirectionDiff = 10;
        /// <summary>
        /// Lower bound in m/s used by adjustSpeed when scaling direction vectors and by
        /// getSpeedString when deciding to print "0".
        /// </summary>
        protected const float MinVisibleSpeed = 0.2f;
        /// <summary>
        /// Camera set used for index 0 of the view combo; it is rewritten when a bird view is
        /// recalculated.
        /// </summary>
        protected CameraAdjustment birdViewAdjustment;
        /// <summary>
        /// Set by the Settings setter so that the next view selection restores the camera saved in
        /// settings instead of computing a new one.
        /// </summary>
        bool firstCameraSetup;
        protected bool hideAllSensorsInSensorPositionList = false;
        App.Settings.Module.View.TargetDrawSettings settings;
        /// <summary>
        /// Camera set for each entry of cmbChooseViewPos, kept index for index with the combo
        /// items; entry 0 is the bird view.
        /// </summary>
        List<CameraAdjustment> sensorPositionList = new List<CameraAdjustment>();
        /// <summary>
        /// Most recent data passed to UpdateSensorList; it also supplies the timestamp for the
        /// motion camera and is used to refill the position list.
        /// </summary>
        InterpretedCANData lastData = new InterpretedCANData();
        /// <summary>
        /// Compared with the access attribute's Browsable flag when the view combo opens; a
        /// difference triggers a refill of the position list.
        /// </summary>
        bool showAllSensorInSensorPositionList = true;
        App.Settings.Module.App.SFPropertyAccessControlAttribute showAllSensorInSensorPositionListAccessAttribute = new App.Settings.Module.App.SFPropertyAccessControlAttribute();
        List<string> sensorNames = new List<string>();
        /// <summary>
        /// Screen that last held the form, so monitorChanged can tell when a move crosses to
        /// another monitor.
        /// </summary>
        Screen oldScreen = null;
        /// <summary>
        /// When set, CheckOverwriteOrientation lets sensors of interpretation type 4 or 5 use the
        /// overwrite option in coordinate conversion.
        /// </summary>
        protected bool overWriteSensorOrientation = false;
        /// <summary>
        /// Per drawing index, whether target positions already arrive in world coordinates;
        /// SensorUsesGlobalCoordinates reads it with bounds checks.
        /// </summary>
        internal List<bool> sensorUsesGlobalCoordinates;

        /// <summary>
        /// One signal per channel of interest, filled by InitChannels and read by
        /// UpdateChannelData.
        /// </summary>
        Dictionary<ChannelsOfInterrest, Signal> channelSignals = new Dictionary<ChannelsOfInterrest, Signal>();
        /// <summary>
        /// Motion signals grouped by the sensor ID taken from the signal name, then keyed by full
        /// signal name.
        /// </summary>
        Dictionary<int, Dictionary<string, Signal>> currentMotion = new Dictionary<int, Dictionary<string, Signal>>();
        /// <summary>
        /// Beam defaults given to corner sensors; HandleUMRRSensor treats a matching beam angle or
        /// length as an old default and clears it.
        /// </summary>
        int cornerDefaultBeamAngle = 60;
        int cornerDefaultBeamLen = 5;
        /// <summary>
        /// Beam defaults a UMRR sensor receives in locked runtime when its angle or length is zero.
        /// </summary>
        int umrrDefaultBeamAngle = 30;
        int umrrDefaultBeamLen = 30;
        /// <summary>
        /// Last known unit direction of each object, keyed by drawing index and then object ID, so
        /// adjustSpeed can orient slow or unsteady speed vectors.
        /// </summary>
        Dictionary<int, Dictionary<int, Vector3>> ObjectSpeedCache = new Dictionary<int, Dictionary<int, Vector3>>();

        /// <summary>
        /// Swapping settings moves data bindings and the PropertyChanged handler from the old
        /// object to the new one. It also passes the object to the drive view and arms
        /// firstCameraSetup. Assigning null only unbinds.
        /// </summary>
        public App.Settings.Module.View.TargetDrawSettings Settings
        {
            get { return settings; }
            set
            {
                if (settings != null)
                {
                    settings.ResetDataBindings(this);
                    settings.PropertyChanged -= settings_PropertyChanged;
                }
                settings = value;
                if (settings != null)
                {
                    settings.SetDataBindings(this);
                    settings.PropertyChanged += settings_PropertyChanged;
                }

                if (driveViewControl != null)
                {
                    driveViewControl.Settings = settings;
                }
                firstCameraSetup = true;
            }
        }


        /// <summary>
        /// Creates a default drawing entry only when neither an index nor an entry was found. The
        /// entry starts with the given name and colour and with velocity vector and all number
        /// labels off. It is appended to SensorDrawing, and idx receives its new position.
        /// </summary>
        private void ensureValidSettings(ref int idx, ref App.Settings.Module.View.SensorDrawingSettings sds, string name, Color color)
        {
            if ((idx != -1) || (sds != null))
            {
                return;
            }
            sds = new App.Settings.Module.View.SensorDrawingSettings();
            sds.SensorName = name;
            sds.TargetColor = color;
            sds.ShowVelocityVector = false;

            sds.ObjectNumberSettings.ShowNumber = false;
            sds.ObjectIDSettings.ShowNumber = false;
            sds.ObjectClassNumberSettings.ShowNumber = false;
            sds.SensorNumberSettings.ShowNumber = false;

            idx = settings.SensorDrawing.Count;
            settings.SensorDrawing.Add(sds);
        }

        

        
        /// <summary>
        /// Reacts to settings changes by name prefix. Class drawing changes rebuild the legend. A
        /// 2D FFT toggle shows or hides the FFT panel and attaches or detaches the speed-bin
        /// handlers, so those controls write nothing to settings while the mode is off.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.StartsWith("ObjectClassDrawingSettings"))
            {
                driveViewControl.SetupLegendRendering();
            }
            else if(e.PropertyName.StartsWith("For2DFFT"))
            {
                this.pnl2DFFTControls.Visible = settings.For2DFFT;
                if (!settings.For2DFFT)
                {
                    // Removing with a new delegate works because delegates to the same method on
                    // the same target compare equal.
                    this.scrSpeedBin.ValueChanged -= new System.EventHandler(this.scrSpeedBin_ValueChanged);
                    this.ckbAllSpeedBins.CheckedChanged -= new System.EventHandler(this.ckbAllSpeedBins_CheckedChanged);
                }
                else
                {
                    this.scrSpeedBin.ValueChanged += new System.EventHandler(this.scrSpeedBin_ValueChanged);
                    this.ckbAllSpeedBins.CheckedChanged += new System.EventHandler(this.ckbAllSpeedBins_CheckedChanged);
                }
            }
        }

        /// <summary>
        /// Member names are matched as case-insensitive prefixes of signal names, so their spelling
        /// and declaration order decide which signal lands in which channel.
        /// </summary>
        public enum ChannelsOfInterrest
        {
            Curve_Radius0, Curve_Radius1, Curve_Radius2, Curve_Radius3, Curve_Max_Length, 
            speed_Sign, Speed, Yaw_Sign, Yaw_Rate, ReverseGear, 
        }

        private enum NearestObjectCorner
        {
            BACKLEFT, FRONTLEFT, FRONTRIGHT, BACKRIGHT, UNKNOWN,
        }

        /// <summary>
        /// The bird-view camera starts 100 units above the origin, looking at the origin with the
        /// up vector along +X. The form also follows main-window moves so it can repaint after a
        /// change of monitor.
        /// </summary>
        public TargetDrawForm()
        {
            InitializeComponent();
            MainForm.Instance.Move += Instance_Move;
            birdViewAdjustment = new CameraAdjustment();
            birdViewAdjustment.cameraLocation = new Vector3(0, 0, 100);
            birdViewAdjustment.cameraDirection = new Vector3(0, 0, 0);
            birdViewAdjustment.cameraUpVector = new Vector3(1, 0, 0);
            driveViewControl.TargetDoubleClickedEvent += driveViewControl_TargetDoubleClickedEvent;
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Sizes the 3D control to the full form width and to the height below its top edge. A zero
        /// width or height is raised to 1 before InitializeView runs.
        /// </summary>
        protected virtual void InitDirectXControl()
        {
            driveViewControl.Size = new Size(Size.Width, Height - driveViewControl.Location.Y);
            if (driveViewControl.Width == 0)
            {
                driveViewControl.Width++;
            }
            if (driveViewControl.Height == 0)
            {
                driveViewControl.Height++;
            }

            driveViewControl.InitializeView();
        }

        /// <summary>
        /// Lane values are cleared first so no values from earlier data remain before the sensor
        /// positions and channel signals are rebuilt from the new data.
        /// </summary>
        internal void InitForm(InterpretedCANData interpretedCANData)
        {
            settings.AutomotiveSettings.LaneSettings.LaneCalcValues.ClearValues();
            FillSensorPositionList(interpretedCANData);
            InitChannels(interpretedCANData);
        }

        /// <summary>
        /// Makes bird view the first combo item and appends its camera to sensorPositionList, so
        /// combo index 0 and list index 0 both mean bird view.
        /// </summary>
        protected void InitViewSelectComboBox()
        {
            cmbChooseViewPos.Items.Clear();
            sensorPositionList.Add(this.birdViewAdjustment);
            cmbChooseViewPos.Items.Add(Modules.View.TargetDraw.Properties.Resources.cmbItemBirdView);
        }

        protected virtual void adjustObjectDraw()
        {
        }

        /// <summary>
        /// Without a video overlay, bird view outside free viewport mode refreshes the channel
        /// data. The motion camera then follows it, except in ego viewport mode, with long.MaxValue
        /// as the time when no frame timestamp exists. With an overlay, channel data is always
        /// refreshed and the overlay is passed on only if a video module reports it is connected.
        /// Updated is cleared on every overlay redraw.
        /// </summary>
        public virtual void DoRedraw(VideoOverlayHelper videoOverlayHelper)
        {
            if (videoOverlayHelper == null)
            {
                adjustObjectDraw();
                if (driveViewControl.IsBirdView && settings?.DisplayType != DisplayType.FREE_VIEWPORT)
                {
                    UpdateChannelData();
                    if (DisplayType.ECGO_VIEWPORT != settings?.DisplayType)
                    {
                        driveViewControl.updateMotionCamera(lastData?.TriggerdCANFrame?.TimeStamp ?? long.MaxValue);
                    }
                }
                driveViewControl.Refresh();
            }
            else
            {
                
                this.UpdateChannelData();
                driveViewControl.Refresh();
                bool m = false;
                videoOverlayHelper.RaiseVideoModuleConntectedCheck(ref m);
                videoOverlayHelper.Updated = false;
                if (m)
                {
                    this.driveViewControl.UpdateVideoOverlayHelper(videoOverlayHelper);
                }
            }
        }

        protected virtual void CleanSensorDrawingSettings(int SensorCount)
        {
            List<App.Settings.Module.View.SensorDrawingSettings> tmpRecords = new List<App.Settings.Module.View.SensorDrawingSettings>();
            for (int i = 0; i < Settings.SensorDrawing.Count; ++i)
            {
                App.Settings.Module.View.SensorDrawingSettings tsds = Settings.SensorDrawing[i];
                if (!string.IsNullOrEmpty(tsds.SensorName) && tsds.SensorName.StartsWith("@"))
                {
                    tmpRecords.Add(tsds);
                    if (i < SensorCount)
                    {
                        Settings.SensorDrawing[i] = new App.Settings.Module.View.SensorDrawingSettings();
                    }
                }
            }
            // Trims anything beyond the sensor slots plus the "@" entries, then pads with fresh
            // entries if there are fewer than SensorCount.
            int minSize = SensorCount + tmpRecords.Count;
            if (Settings.SensorDrawing.Count > minSize)
            {
                Settings.SensorDrawing.RemoveRange(minSize, Settings.SensorDrawing.Count - minSize);
            }
            while (Settings.SensorDrawing.Count < SensorCount)
            {
                Settings.SensorDrawing.Add(new App.Settings.Module.View.SensorDrawingSettings());
            }
            for (int ii = 0; ii < tmpRecords.Count; ++ii)
            {
                int ij = ii + SensorCount;
                if (ij >= settings.SensorDrawing.Count)
                {
                    Settings.SensorDrawing.Add(tmpRecords[ii]);
                }
                else
                {
                    Settings.SensorDrawing[ij] = tmpRecords[ii];
                }
            }
        }



        /// <summary>
        /// A null polygon dictionary returns false without reaching the view. Otherwise the view's
        /// result is returned.
        /// </summary>
        internal bool ProcessPolygons(Dictionary<string, List<List<PointF>>> poygonList, bool showCaption, Dictionary<string, Color> colorList)
        {
            if (poygonList == null)
            {
                return false;
            }
            return driveViewControl.UpdatePolygons(poygonList, showCaption, colorList);
        }

        /// <summary>
        /// Returns true only when the form's current screen differs from the one last recorded, and
        /// records it. The first call after construction returns true because none was recorded
        /// yet.
        /// </summary>
        private bool monitorChanged()
        {
            Screen container = Screen.FromControl(this);
            if ((container == null) || (container.Equals(oldScreen)))
            {
                return false;
            }
            oldScreen = container;
            return true;
        }

        /// <summary>
        /// Invalidates, paints synchronously and refreshes both the form and the 3D control. This
        /// is used after a monitor change, where a plain invalidate may not redraw the DirectX
        /// surface.
        /// </summary>
        private void ForceRepaint()
        {
            this.Invalidate();
            this.Update();
            this.Refresh();
            this.driveViewControl?.Invalidate();
            this.driveViewControl?.Update();
            this.driveViewControl?.Refresh();
        }

        void Instance_Move(object sender, EventArgs e)
        {
            if (monitorChanged())
            {
                ForceRepaint();
            }
        }

        protected override void OnMove(EventArgs e)
        {
            if (monitorChanged())
            {
                ForceRepaint();
            }

            base.OnMove(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            MainForm.Instance.Move -= Instance_Move;
            base.OnClosing(e);
        }

        /// <summary>
        /// Re-creates the DirectX view whenever the form settles into a docked state, that is
        /// anything other than Float or Dockable.
        /// </summary>
        protected override void DockStateChangeCustom()
        {
            if (DockState != Forms.Docking.DockState.Float &&
                 DockState != Forms.Docking.DockState.Dockable)
            {
                InitDirectXControl();
            }
        }

        /// <summary>
        /// Subclasses set this to keep OnLoad from starting background image rendering.
        /// </summary>
        protected bool postponeBGIRendering { get; set; } = false;

        /// <summary>
        /// The user-level handler runs once before subscribing so the form starts with the current
        /// level applied. In 2D FFT mode the controls are loaded from settings. Otherwise the
        /// speed-bin handlers are detached and background image setup starts on a thread-pool task
        /// unless postponed.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            mainForm_userLevelChanged();
            MainForm.Instance.userLevelChanged += mainForm_userLevelChanged;

            if (Settings != null)
            {
                cbtnSeq.Visible = settings.For2DFFT;
                pnl2DFFTControls.Visible = settings.For2DFFT;
                if (settings.For2DFFT)
                {
                    cbtnSeq.SelectedStep = settings.SelectedSeq;
                    this.scrSpeedBin.Value = settings.SelectedSpeedBin;
                    this.ckbAllSpeedBins.Checked = settings.AllSpeedBins;
                    lbl2DfftSpeedBinValue.Text = settings.SelectedSpeedBin.ToString();
                    this.btn2DfftTxBeamSelect.SelectedTXBeam = (TargetDraw.Controls.TxBeamSelection)settings.SelectedTxBeam;
                }
                else
                {
                    this.scrSpeedBin.ValueChanged -= new System.EventHandler(this.scrSpeedBin_ValueChanged);
                    this.ckbAllSpeedBins.CheckedChanged -= new System.EventHandler(this.ckbAllSpeedBins_CheckedChanged);
                    if (!postponeBGIRendering)
                    {
                        Task.Run(()=> driveViewControl.SetUpBGImageRendering());
                    }
                }

            }
            base.OnLoad(e);
        }


        /// <summary>
        /// Refills the position list only when the access attribute's visibility no longer matches
        /// the flag, using the last received data.
        /// </summary>
        private void cmbChooseViewPos_DropDown(object sender, EventArgs e)
        {
            if (showAllSensorInSensorPositionList != showAllSensorInSensorPositionListAccessAttribute.Browsable)
            {
                FillSensorPositionList(lastData);
            }
        }

        /// <summary>
        /// Only acts in 2D FFT mode. When all speed bins are chosen, the single-bin scroll bar and
        /// its labels are disabled, and the choice is written to settings.
        /// </summary>
        private void ckbAllSpeedBins_CheckedChanged(object sender, EventArgs e)
        {
            if(settings.For2DFFT)
            {
                if(this.ckbAllSpeedBins.Checked)
                {
                    this.scrSpeedBin.Enabled = false;
                    this.lbl2DfftSpeedBin.Enabled = false;
                    this.lbl2DfftSpeedBinValue.Enabled = false;
                }
                else
                {
                    this.scrSpeedBin.Enabled = true;
                    this.lbl2DfftSpeedBin.Enabled = true;
                    this.lbl2DfftSpeedBinValue.Enabled = true;
                }
                settings.AllSpeedBins = this.ckbAllSpeedBins.Checked;
            }
        }


        private void TargetDrawForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            driveViewControl.OnClosing();
        }

        /// <summary>
        /// Re-initialises the 3D view when the window state differs from the one stored in settings
        /// and the stored state is Minimized.
        /// </summary>
        private void TargetDrawForm_Resize(object sender, EventArgs e)
        {
            if (Settings != null && this.WindowState != Settings.WindowState)
            {
                if (Settings.WindowState == FormWindowState.Minimized)
                {
                    driveViewControl.InitializeView();
                }
            }

        }

        /// <summary>
        /// Sends a command to switch to the data explorer for the clicked target. The parameters go
        /// in the order class number, target list index, object number, so the receiver must read
        /// them in that order.
        /// </summary>
        private void driveViewControl_TargetDoubleClickedEvent(object sender, EventArgs e)
        {
            int id = driveViewControl.LastClickedTarget.TargetListIndex;
            int n = driveViewControl.LastClickedTarget.ObjectNumber;
            int ObjectClassNumber = driveViewControl.LastClickedTarget.ObjectClassNumber;
            SFCommand sfCommand = new SFCommand(SFCommandSwitch.SwitchToDataExplorerModule);
            sfCommand.Parameters.Add(ObjectClassNumber);
            sfCommand.Parameters.Add(id);
            sfCommand.Parameters.Add(n);
            CommandOutput.RaiseNewDataEvent(new App.Module.IO.DataEventArgs(sfCommand));
        }

        /// <summary>
        /// Each button forwards a fixed step to the drive view; plus and minus zoom by
        /// moveDirectionDiff in opposite directions.
        /// </summary>
        private void btnPlus_Click(object sender, EventArgs e)
        {
            driveViewControl.Zoom(moveDirectionDiff);
        }

        private void btnMinus_Click(object sender, EventArgs e)
        {
            driveViewControl.Zoom(-moveDirectionDiff);
        }

        private void btnLeft_Click(object sender, EventArgs e)
        {
            driveViewControl.MoveCameraDirection(DriveViewMDXControl.CameraDirectionChange.Left);
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            driveViewControl.MoveCameraDirection(DriveViewMDXControl.CameraDirectionChange.Up);
        }

        private void btnRight_Click(object sender, EventArgs e)
        {
            driveViewControl.MoveCameraDirection(DriveViewMDXControl.CameraDirectionChange.Right);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            driveViewControl.MoveCameraDirection(DriveViewMDXControl.CameraDirectionChange.Down);
        }

        /// <summary>
        /// is called when a new file was opened
        /// </summary>
        internal void HandleNewFileEvent()
        {
            // Lets the drive view reset for the new file and drops lane values computed from the
            // previous one.
            driveViewControl.HandleNewFileEvent();
            settings.AutomotiveSettings.LaneSettings.LaneCalcValues.ClearValues();
        }

        #region ------- channel computation -------

        /// <summary>
        /// Rebuilds the motion signals, then assigns each signal to the first channel, in enum
        /// declaration order, whose name prefixes the signal name and that is still free. Example:
        /// "SPEED_SIGN_X" is tested against speed_Sign before Speed and lands there. Once
        /// speed_Sign is taken, a later sign signal falls through to Speed if that is still free.
        /// </summary>
        void InitChannels(InterpretedCANData interpretedCANData)
        {
            InitMotionChannels(interpretedCANData);
            channelSignals.Clear();
            foreach (Signal sig in interpretedCANData.ChannelList)
            {
                foreach (ChannelsOfInterrest coi in Enum.GetValues(typeof(ChannelsOfInterrest)))
                {
                    if (!channelSignals.ContainsKey(coi))
                    {
                        // The exact-case test is already covered by the case-insensitive test that
                        // follows it.
                        if (sig.Name.StartsWith(Enum.GetName(typeof(ChannelsOfInterrest), coi)) ||
                            sig.Name.ToUpper().StartsWith(Enum.GetName(typeof(ChannelsOfInterrest), coi).ToUpper()))
                        {
                            channelSignals[coi] = sig;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops all collected motion signals and clears the view's motion history;
        /// InitMotionChannels has to run again before motion values are produced.
        /// </summary>
        internal void ResetMotion()
        {
            currentMotion = new Dictionary<int, Dictionary<string, Signal>>();
            driveViewControl.ResetMotion();
        }

        /// <summary>
        /// Collects speed, yaw and reverse-gear signals per sensor ID, which
        /// SensorPosition.IDfromName derives from the signal name. Names that yield a negative ID
        /// are not kept. currentMotion is not cleared here, so entries from earlier data remain
        /// until ResetMotion.
        /// </summary>
        void InitMotionChannels(InterpretedCANData interpretedCANData)
        {

            foreach (Signal sig in interpretedCANData.ChannelList)
            {
                foreach (ChannelsOfInterrest coi in new ChannelsOfInterrest[]{ 
                    
                    ChannelsOfInterrest.Speed, ChannelsOfInterrest.speed_Sign,
                    ChannelsOfInterrest.Yaw_Rate, ChannelsOfInterrest.Yaw_Sign, ChannelsOfInterrest.ReverseGear} )
                {
                    if (sig.Name.ToUpper().StartsWith(Enum.GetName(typeof(ChannelsOfInterrest), coi).ToUpper()))
                    {
                        int sensorID = SensorPosition.IDfromName(sig.Name);
                        if (0 <= sensorID)
                        {
                            if (!currentMotion.ContainsKey(sensorID))
                            {
                                currentMotion[sensorID] = new Dictionary<string, Signal>();
                            }
                            currentMotion[sensorID][sig.Name] = sig;
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// For each sensor with motion signals, reads the set values and writes speed, yaw rate and
        /// reverse into that sensor's MotionParameter, creating one if missing. Speed in km/h is
        /// divided by 3.6 and yaw in rad is converted to degrees. Example: 36 km/h with speed_Sign
        /// 0 becomes -10 m/s. A sign that was never read (-1) or any nonzero value keeps the sign.
        /// </summary>
        void UpdateMotionChannel()
        {

            Dictionary<int, App.Settings.Module.View.MotionParameter> mp = settings?.AutomotiveSettings?.SensorMotion;
            if (mp == null)
            {
                return;
            }
            // Keys and values are copied to arrays so that the loops do not enumerate the
            // dictionaries directly.
            foreach (int sensorID in currentMotion.Keys.ToArray())
            {
                float speed = float.NaN;
                int signChangeSpeed = -1;
                float turnrate = float.NaN;
                int signChangeRate = -1;
                int reverse = -1;
                if (!mp.ContainsKey(sensorID))
                {
                    mp[sensorID] = new App.Settings.Module.View.MotionParameter();
                }
                foreach (Signal sig in currentMotion[sensorID].Values.ToArray<Signal>())
                {
                    if (!sig.WasSet)
                    {
                        continue;
                    }
                    // speed_Sign comes before Speed here because a name like "Speed_Sign..." also
                    // starts with "SPEED"; with the other order the sign would be read as a speed.
                    foreach (ChannelsOfInterrest coi in new ChannelsOfInterrest[]{ 
                    
                    ChannelsOfInterrest.speed_Sign, ChannelsOfInterrest.Speed,
                    ChannelsOfInterrest.Yaw_Rate, ChannelsOfInterrest.Yaw_Sign, ChannelsOfInterrest.ReverseGear} )
                    {
                        if (sig.Name.ToUpper().StartsWith(Enum.GetName(typeof(ChannelsOfInterrest), coi).ToUpper()))
                        {
                            switch (coi)
                            {
                                case ChannelsOfInterrest.Speed:
                                    speed = Convert.ToSingle(sig.Value);
                                    // A value in km/h is divided by 3.6, so the speed is kept in
                                    // m/s.
                                    if (DataUnit._km_per_h == sig.DataUnit)
                                    {
                                        speed = speed / 3.6f;
                                    }
                                    break;
                                case ChannelsOfInterrest.Yaw_Rate:
                                    turnrate = Convert.ToSingle(sig.Value);
                                    if (DataUnit._rad == sig.DataUnit)
                                    {
                                        turnrate = Convert.ToSingle(BaseAngle.Rad2Deg(turnrate));
                                    }
                                    break;
                                case ChannelsOfInterrest.speed_Sign:
                                    signChangeSpeed = Convert.ToInt32(sig.Value);
                                    break;

                                case ChannelsOfInterrest.Yaw_Sign:
                                    signChangeRate = Convert.ToInt32(sig.Value);
                                    break;
                                case ChannelsOfInterrest.ReverseGear:
                                    reverse = Convert.ToInt32(sig.Value);
                                    break;
                            }
                            break;
                        }
                    }
                }
                // Each value is written only if its signal was read, so unset channels leave the
                // stored motion unchanged.
                if (!float.IsNaN(speed))
                {
                    mp[sensorID].Speed = (0 != signChangeSpeed) ? speed : -speed;
                }
                if (!float.IsNaN(turnrate))
                {
                    mp[sensorID].YawRate = (0 != signChangeRate) ? turnrate : -turnrate;
                }
                // Reverse is -1 until a ReverseGear signal was read, so only a real reading
                // changes the stored flag.
                if (0 <= reverse)
                {
                    mp[sensorID].Reverse = (0 != reverse);
                }
            }
        }

        /// <summary>
        /// Refreshes per-sensor motion, then copies the lane channels into LaneCalcValues and sets
        /// signed speed and yaw rate. Here only a sign of exactly 1 keeps the value and any other
        /// read value negates it. Example: speed 20 m/s with speed_Sign 0 gives -20. Speed is
        /// written on every call and is 0 without a Speed channel.
        /// </summary>
        internal void UpdateChannelData()
        {
            UpdateMotionChannel();

            App.Settings.Module.View.LaneCalcValues lcv = settings?.AutomotiveSettings?.LaneSettings?.LaneCalcValues;
            if (lcv == null)
            {
                return;
            }
            float speed = 0;
            int speedSign = 1;
            float yawrate = float.NaN;
            int yawSign = 1;
            // Cleared before the values are written again.
            lcv.ValuesChanged = false;

            foreach (ChannelsOfInterrest key in channelSignals.Keys )
            {
                Signal sig = channelSignals[key];
                switch (key)
                {
                    case ChannelsOfInterrest.Curve_Radius0:
                        // The Curve_Radius0 channel feeds the lane width field.
                        lcv.LaneWidth = Convert.ToSingle(sig.Value);
                        break;
                    case ChannelsOfInterrest.Curve_Radius1:
                        lcv.CurveRadius1 = Convert.ToSingle(sig.Value);
                        break;
                    case ChannelsOfInterrest.Curve_Radius2:
                        lcv.CurveRadius2 = Convert.ToSingle(sig.Value);
                        break;
                    case ChannelsOfInterrest.Curve_Radius3:
                        lcv.CurveRadius3 = Convert.ToSingle(sig.Value);
                        break;
                    case ChannelsOfInterrest.Curve_Max_Length:
                        lcv.CurveRadiusLength = Convert.ToSingle(sig.Value);
                        break;
                    // Unlike the sign and yaw channels, Speed is read whether or not its signal
                    // was set in the current frame.
                    case ChannelsOfInterrest.Speed:
                        speed = Convert.ToSingle(sig.Value);
                        if (DataUnit._km_per_h == sig.DataUnit)
                        {
                            speed = speed / 3.6f;
                        }
                        break;
                    case ChannelsOfInterrest.speed_Sign:
                        if (sig.WasSet)
                        {
                            speedSign = Convert.ToInt32(sig.Value);
                        }
                        break;
                    case ChannelsOfInterrest.Yaw_Rate:
                        if (sig.WasSet)
                        {
                            yawrate = Convert.ToSingle(sig.Value);
                            if (DataUnit._rad == sig.DataUnit)
                            {
                                yawrate = Convert.ToSingle(BaseAngle.Rad2Deg(yawrate));
                            }
                        }
                        break;
                    case ChannelsOfInterrest.Yaw_Sign:
                        if (sig.WasSet)
                        {
                            yawSign = Convert.ToInt32(sig.Value);
                        }
                        break;
                }
            }

            lcv.Speed = (1 == speedSign) ? speed : -speed;
            // Yaw rate stays unchanged unless a yaw signal was set, since yawrate starts as NaN.
            if (!float.IsNaN(yawrate))
            {
                lcv.YawRate = (1 == yawSign) ? yawrate : -yawrate;
            }

        }

        #endregion


        protected virtual void HandleMiscSensor(int iSensor, Sensor sensor)
        {

        }

        /// <summary>
        /// Zeroes the beam and turns off the sensor number and target drawing for this drawing
        /// index.
        /// </summary>
        protected virtual void HideSensor(int iSensor, Sensor sensor, bool checkAppType)
        {
            Settings.SensorDrawing[iSensor].BeamAngle = 0;
            Settings.SensorDrawing[iSensor].BeamLength = 0;
            Settings.SensorDrawing[iSensor].ShowSensorNumber = false;
            Settings.SensorDrawing[iSensor].DrawTargets = false;
        }

        /// <summary>
        /// Gives corner sensors a short wide beam in brown, with neither the sensor number nor
        /// targets drawn.
        /// </summary>
        protected virtual void HandleCornerSensor(int iSensor, Sensor sensor)
        {
            Settings.SensorDrawing[iSensor].BeamAngle = cornerDefaultBeamAngle;
            Settings.SensorDrawing[iSensor].BeamLength = cornerDefaultBeamLen;
            Settings.SensorDrawing[iSensor].BeamColor = Color.Brown;
            Settings.SensorDrawing[iSensor].ShowSensorNumber = false;
            Settings.SensorDrawing[iSensor].DrawTargets = false;
        }

        /// <summary>
        /// Inactive sensors and sensors with usage type from 10 up to but not including 32 are
        /// hidden, matching the filter in UpdateSensorList. In locked runtime, a beam angle or
        /// length equal to the corner default clears both, and zero values then take the UMRR
        /// defaults. Example: angle 60 and length 12 are cleared and become 30 and 30. Outside
        /// locked runtime visible sensors are left unchanged.
        /// </summary>
        protected virtual void HandleUMRRSensor(int iSensor, Sensor sensor)
        {
            if ((sensor.IsInactive) || ((10 <= sensor.UsageType) && (32 > sensor.UsageType)))
            {
                HideSensor(iSensor, sensor, false);
                return;
            }
            else if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.LockedRunTime)
            {
                if (Settings.SensorDrawing[iSensor].BeamLength == cornerDefaultBeamLen || Settings.SensorDrawing[iSensor].BeamAngle == cornerDefaultBeamAngle)
                { //hide old default settings an set not at all
                    Settings.SensorDrawing[iSensor].BeamAngle = 0;
                    Settings.SensorDrawing[iSensor].BeamLength = 0;
                }
                if (Settings.SensorDrawing[iSensor].BeamAngle == 0)
                {
                    Settings.SensorDrawing[iSensor].BeamAngle = umrrDefaultBeamAngle;
                }
                if (Settings.SensorDrawing[iSensor].BeamLength == 0)
                {
                    Settings.SensorDrawing[iSensor].BeamLength = umrrDefaultBeamLen;
                }
                Settings.SensorDrawing[iSensor].BeamColor = Color.Red;
                Settings.SensorDrawing[iSensor].ShowSensorNumber = true;
                Settings.SensorDrawing[iSensor].SensorNumberSettings.NumberColor = Color.Khaki;
                Settings.SensorDrawing[iSensor].DrawTargets = true;
            }
        }

        /// <summary>
        /// Only in locked runtime: bumpers show targets but no beam or sensor number.
        /// </summary>
        protected virtual void HandleBumper(int iSensor, Sensor sensor)
        {
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.LockedRunTime)
            {
                Settings.SensorDrawing[iSensor].BeamAngle = 0;
                Settings.SensorDrawing[iSensor].BeamLength = 0;
                Settings.SensorDrawing[iSensor].ShowSensorNumber = false;
                Settings.SensorDrawing[iSensor].DrawTargets = true;
            }
        }

        /// <summary>
        /// Index 0 is the bird view and index n above 0 uses sensor position n-1. The first
        /// selection after a Settings assignment restores the camera saved in settings instead. The
        /// chosen index is always written back to settings.
        /// </summary>
        protected virtual void cmbChooseViewPos_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbChooseViewPos.SelectedIndex >= sensorPositionList.Count)
            {
                return;
            }
            driveViewControl.ResetMotion();
            if (!firstCameraSetup)
            {
                if (0 == cmbChooseViewPos.SelectedIndex)
                { //BirdView
                    float speedForward = 0;
                    float speedLeft = 0;
                    float yawrate = 0;
                    // The three values returned by CalculateBirdView become the camera location,
                    // and the direction keeps its former Z. The camera changes only when the
                    // calculation succeeds.
                    if (driveViewControl.CalculateBirdView(ref speedForward, ref speedLeft, ref yawrate))
                    {
                        birdViewAdjustment.cameraLocation = new Vector3(speedForward, speedLeft, yawrate);
                        birdViewAdjustment.cameraDirection = new Vector3(speedForward, speedLeft, sensorPositionList[cmbChooseViewPos.SelectedIndex].cameraDirection.Z);
                        sensorPositionList[cmbChooseViewPos.SelectedIndex] = birdViewAdjustment;
                        driveViewControl.SetCameraAdjustment(sensorPositionList[cmbChooseViewPos.SelectedIndex]);
                    }
                }
                else
                {
                    // Prefers the live sensor position from the view. The stored list entry is
                    // used when the view has too few positions.
                    if ((null != driveViewControl.SensorPositions) && (driveViewControl.SensorPositions.Count > cmbChooseViewPos.SelectedIndex - 1))
                    {
                        driveViewControl.SetCameraAdjustment(GetCameraAdjustment(driveViewControl.SensorPositions[cmbChooseViewPos.SelectedIndex - 1]));
                    }
                    else
                    {
                        driveViewControl.SetCameraAdjustment(sensorPositionList[cmbChooseViewPos.SelectedIndex]);
                    }
                    // Fixed zoom step applied after switching to a sensor viewpoint.
                    driveViewControl.Zoom(-12);
                }
            }
            else
            {
                SetToSavedCameraAdjustment();
                firstCameraSetup = false;
            }

            settings.SelectedPosID = cmbChooseViewPos.SelectedIndex;
        }

        /// <summary>
        /// Puts the camera at the sensor with Z as up. The camera looks at a point 100 units along
        /// the sensor's zero-azimuth, zero-elevation axis in world coordinates, flattened to height
        /// 0 so the view stays level.
        /// </summary>
        protected SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment GetCameraAdjustment(SensorPosition sensorPosition)
        {
            SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment result = new SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment();
            result.cameraLocation = sensorPosition.Position;
            result.cameraUpVector = new Vector3(0, 0, 1);
            SmartFrame.Basic.PolarCoordinates buff = PolarCoordinates.CreateRad(100, 0, 0);
            Vector3 pc = sensorPosition.SensorCoord2World(buff, overWriteSensorOrientation);
            result.cameraDirection = new Vector3(pc.X, pc.Y, 0);
            return result;
        }

        /// <summary>
        /// Location and direction come from settings. The up vector comes from settings only when
        /// all sensors are hidden; otherwise it comes from the list entry at the combo's selected
        /// index, so that index must be valid.
        /// </summary>
        private void SetToSavedCameraAdjustment()
        {
            SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment ca = new SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment();
            ca.cameraDirection = settings.CameraDirection;
            ca.cameraLocation = settings.CameraLocation;
            ca.cameraUpVector = (hideAllSensorsInSensorPositionList) ?
                                     settings.CameraUpVector :
                                    sensorPositionList[cmbChooseViewPos.SelectedIndex].cameraUpVector;
            driveViewControl.SetCameraAdjustment(ca);
            firstCameraSetup = false;
        }


        /// <summary>
        /// Reads a positional parameter list: 0 beam colours, 1 radar barriers, 2 alarm zones, 3
        /// alarms, 4 camera ranges. Each slot is applied only if present and of the expected type.
        /// Others are skipped silently, so a short list updates only its leading parts.
        /// </summary>
        internal void ProcessAnalyzerOutput(List<object> sfCommandParameters)
        {
            if (0 < sfCommandParameters.Count)
            {
                if (sfCommandParameters[0] is List<Color>)
                {
                    driveViewControl.UpdateSensorBeamColors(sfCommandParameters[0] as List<Color>);
                }
            }
            if (1 < sfCommandParameters.Count)
            {
                if (sfCommandParameters[1] is Dictionary<Point, LineSetting>)
                {
                    driveViewControl.UpdateRadarBarriers(sfCommandParameters[1] as Dictionary<Point, LineSetting>);
                }
            }
            if (2 < sfCommandParameters.Count)
            {
                if (sfCommandParameters[2] is List<AlarmZoneSettings>)
                {
                    driveViewControl.UpdateAlarmZoneAreas(sfCommandParameters[2] as List<AlarmZoneSettings>);
                }
            }
            if (3 < sfCommandParameters.Count)
            {
                if (sfCommandParameters[3] is List<Alarm>)
                {
                    driveViewControl.UpdateAlarm(sfCommandParameters[3] as List<Alarm>);
                }
            }
            if (4 < sfCommandParameters.Count && sfCommandParameters[4] is List<CameraRangeSettings>)
            {
                driveViewControl.UpdateCameraRanges(sfCommandParameters[4] as List<CameraRangeSettings>);
            }
        }


        /// <summary>
        /// The menu item's text names the target type. Default fields are seeded for that type
        /// before the field chooser opens, and the selection is stored only when the dialog returns
        /// OK.
        /// </summary>
        private void tssmi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tssmi = sender as ToolStripMenuItem;
            if (null == tssmi)
            {
                return;
            }

            object obj = SmartFrame.Modules.DataPro.UMRR.Helper.Target.GetTargetTypeObject(tssmi.Text);
            if (null == obj)
            {
                return;
            }
            var CFD = new App.Forms.Helper.ChooseFieldsDialog();
            var typeList = new List<SmartFrame.App.Manager.Helper.DescriptionHelper.ObjectType>();
            typeList.Add(new SmartFrame.App.Manager.Helper.DescriptionHelper.ObjectType(obj, -1, 600));
            CFD.ObjectToDisplay = typeList;
            AddDefaultListItems(tssmi.Text);
            CFD.ChoosenFieldNames = GetTargetInfoFieldLists(tssmi.Text);
            if (CFD.ShowDialog(this) == DialogResult.OK)
            {
                SetTargetInfoFieldLists(CFD.ChoosenFieldNames, tssmi.Text);
            }
        }


        /// <summary>
        /// Inserts the target-type menu as the second context menu item, except for the Customized
        /// and CustomizedLocked user levels.
        /// </summary>
        protected virtual void TargetDrawForm_Load(object sender, EventArgs e)
        {
            App.Settings.Module.App.SFUserLevel userLevel = SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime;
            if (userLevel != App.Settings.Module.App.SFUserLevel.Customized
                && userLevel != App.Settings.Module.App.SFUserLevel.CustomizedLocked)
            {
                cmsForm.Items.Insert(1, SmartFrame.Modules.DataPro.UMRR.Helper.Target.initMenu(tssmi_Click, settings?.getActiveTypes()));
            }
        }

        /// <summary>
        /// Overwrites the target's class only when Unit accepts the given ID, so an invalid class
        /// keeps whatever was set before, such as 100 plus the object ID.
        /// </summary>
        protected virtual void AdjustTargetClass(TargetToDraw t, int objectClass, int sensorNr)
        {
            if (Unit.ValidClassID(objectClass))
            {
                t.ObjectClassNumber = objectClass;
            }
        }

        /// <summary>
        /// Sets the given class when valid, otherwise derives the class from the object length
        /// </summary>
        /// <param name="t">object to check</param>
        /// <param name="objectClass">class id</param>
        protected void AdjustTargetClassByLength(TargetToDraw t, int objectClass)
        {
            // Non-negative classes are taken as they are, and without settings nothing changes.
            if (0 <= objectClass)
            {
                t.ObjectClassNumber = objectClass;
                return;
            }
            if (settings == null)
            {
                return;
            }

            // get matching object length configuration
            App.Settings.Module.View.TargetObjectsConfigurationSettings selectedTOC = null;
            // An exact version match wins at once; otherwise the first configuration with version
            // 0 is kept as fallback.
            foreach (App.Settings.Module.View.TargetObjectsConfigurationSettings toc in settings.TargetObjectsConfigurations)
            {
                if (toc.Version == t.ObjectClassVersion)
                {
                    selectedTOC = toc;
                    break;
                }
                if (0 == toc.Version
                    && null == selectedTOC)
                {
                    selectedTOC = toc;
                }
            }

            // set to default when no matching configuration is found
            if (null == selectedTOC)
            {
                t.ObjectClassNumber = 0;
                return;
            }

            // check for matching length class
            float len = Math.Abs(t.Dimensions.X);
            int newClass = 0;
            foreach (App.Settings.Module.View.TargetObjectLengthSettings tol in selectedTOC.ObjectLengths)
            {
                if (len < tol.MinLength)
                {
                    break;
                }
                newClass = tol.ObjectClass;
            }

            t.ObjectClassNumber = newClass;
        }

        /// <summary>
        /// Maps the object data format signal to the class version used to pick a length
        /// configuration; formats 5 and 7 give 1 and anything else gives -1.
        /// </summary>
        public static int GetObjectClassVersion(int objectData0Format)
        {
            switch (objectData0Format)
            {
                case 5:
                case 7:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only SENSORSIDE is resolved; other modes pass through. Objects narrower than 1 are
        /// centred and nearly still ones use RIGHT. Otherwise the sign of relPos.X*heading.Y -
        /// relPos.Y*heading.X chooses. Example: relPos (10,0) and heading (0,1) give 10, hence
        /// LEFT.
        /// </summary>
        protected App.Settings.Module.View.ObjectAnchorCrosswiseModes
                getAnchorCrosswise(App.Settings.Module.View.ObjectAnchorCrosswiseModes userMode,
                Microsoft.DirectX.Vector3 oRelPos, Microsoft.DirectX.Vector3 oHeading, Microsoft.DirectX.Vector3 oDim)
        {
            if (App.Settings.Module.View.ObjectAnchorCrosswiseModes.SENSORSIDE != userMode)
            {
                return userMode;
            }
            if (1 > oDim.Y)
            {
                return App.Settings.Module.View.ObjectAnchorCrosswiseModes.CENTER;
            }
            if (0.01f > oHeading.Length())
            {
                // fall back to standard object anchor for stationary objects
                return App.Settings.Module.View.ObjectAnchorCrosswiseModes.RIGHT;
            }
            float crossProduct = oRelPos.X * oHeading.Y - oRelPos.Y * oHeading.X;
            if (0 > crossProduct)
            {
                return App.Settings.Module.View.ObjectAnchorCrosswiseModes.RIGHT;
            }
            return App.Settings.Module.View.ObjectAnchorCrosswiseModes.LEFT;
        }

        /// <summary>
        /// Lengthwise counterpart of getAnchorCrosswise. Objects shorter than 1 are centred and
        /// nearly still ones use REAR. Otherwise the value is the dot product of the relative
        /// position and the heading, and a negative result means FRONT. Example: relPos (10,0) and
        /// heading (-1,0) give -10, hence FRONT.
        /// </summary>
        protected App.Settings.Module.View.ObjectAnchorLengthwiseModes
                getAnchorLengthwise(App.Settings.Module.View.ObjectAnchorLengthwiseModes userMode,
                Microsoft.DirectX.Vector3 oRelPos, Microsoft.DirectX.Vector3 oHeading, Microsoft.DirectX.Vector3 oDim)
        {
            if (App.Settings.Module.View.ObjectAnchorLengthwiseModes.SENSORSIDE != userMode)
            {
                return userMode;
            }
            if (1 > oDim.X)
            {
                return App.Settings.Module.View.ObjectAnchorLengthwiseModes.CENTER;
            }
            if (0.01f > oHeading.Length())
            {
                // fall back to standard object anchor for stationary objects
                return App.Settings.Module.View.ObjectAnchorLengthwiseModes.REAR;
            }
            float crossProduct = oRelPos.X * oHeading.X + oRelPos.Y * oHeading.Y;
            if (0 > crossProduct)
            {
                return App.Settings.Module.View.ObjectAnchorLengthwiseModes.FRONT;
            }
            return App.Settings.Module.View.ObjectAnchorLengthwiseModes.REAR;
        }


        /// <summary>
        /// Converts an anchor point to the box centre. The anchor offset is built in the object's
        /// frame, front minus half length and left minus half width, then rotated by the heading
        /// and added. Example: pos (10,0), heading (0,2), dims (4,2), FRONT and RIGHT give offset
        /// (-2,1), rotated to (-1,-2), so the centre is (9,-2). With a heading shorter than 0.01
        /// the position is returned unchanged.
        /// </summary>
        protected Vector3 getCenterPosition(App.Settings.Module.View.ObjectAnchorCrosswiseModes userCMode,
                App.Settings.Module.View.ObjectAnchorLengthwiseModes userLMode,
                Microsoft.DirectX.Vector3 oPos, Microsoft.DirectX.Vector3 oHeading, Microsoft.DirectX.Vector3 oDim)
        {
            float headingLen = oHeading.Length();
            float sinHeading = 0;
            float cosHeading = 1;
            Vector3 deltaVec = new Vector3();
            if (0.01f < headingLen)
            {
                switch (userLMode)
                {
                    case App.Settings.Module.View.ObjectAnchorLengthwiseModes.FRONT:
                        deltaVec.X = -oDim.X / 2;
                        break;
                    case App.Settings.Module.View.ObjectAnchorLengthwiseModes.REAR:
                        deltaVec.X = oDim.X / 2;
                        break;
                }
                switch (userCMode)
                {
                    case App.Settings.Module.View.ObjectAnchorCrosswiseModes.LEFT:
                        deltaVec.Y = -oDim.Y / 2;
                        break;
                    case App.Settings.Module.View.ObjectAnchorCrosswiseModes.RIGHT:
                        deltaVec.Y = oDim.Y / 2;
                        break;
                }
                sinHeading = oHeading.Y / headingLen;
                cosHeading = oHeading.X / headingLen;
            }
            deltaVec = new Vector3(deltaVec.X * cosHeading - deltaVec.Y * sinHeading,
                deltaVec.X * sinHeading + deltaVec.Y * cosHeading, deltaVec.Z);
            return oPos + deltaVec;
        }

        /// <summary>
        /// Keeps drawn speed vectors steadily oriented. A heading signal gives direction (cos,
        /// sin), scaled by the speed but at least MinVisibleSpeed. Without one, vectors longer than
        /// 0.8, or new objects just above the minimum, set the cached direction and are returned as
        /// they are. Shorter vectors of known objects take the cached direction at their own
        /// length, floored to MinVisibleSpeed. Example: cached (1,0) and input (0,-0.5) give
        /// (0.5,0).
        /// </summary>
        private Vector3 adjustSpeed(int sensorNumber, int ObjectID, Vector3 speedVector, double speed, double heading)
        {
            if (!ObjectSpeedCache.ContainsKey(sensorNumber))
            {
                ObjectSpeedCache[sensorNumber] = new Dictionary<int, Vector3>(); ;
            }
            if (!double.IsNaN(heading))
            {
                // A heading without a speed is still drawn, at the minimum visible length.
                if (double.IsNaN(speed))
                {
                    speed = MinVisibleSpeed;
                }
                Vector3 directional = new Vector3(Convert.ToSingle(Math.Cos(heading)), Convert.ToSingle(Math.Sin(heading)), 0);
                ObjectSpeedCache[sensorNumber][ObjectID] = directional;
                return Vector3.Scale(directional, Convert.ToSingle(Math.Max(speed, MinVisibleSpeed)));
            }

            float len = speedVector.Length();
            if (MinVisibleSpeed > len)
            {
                len = MinVisibleSpeed;
            }

            // new object with good direction vector or a direction vector changed by sign only
            if ((0.8 < len) ||
                ((MinVisibleSpeed + 0.0001f < len) && (!ObjectSpeedCache[sensorNumber].ContainsKey(ObjectID)))
                )
            {
                ObjectSpeedCache[sensorNumber][ObjectID] = new Vector3(speedVector.X / len, speedVector.Y / len, 0);
                return speedVector;
            }

            // object without good direction vector
            if (!ObjectSpeedCache[sensorNumber].ContainsKey(ObjectID))
            {
                return speedVector;
            }

            // calculate speed vector from cached direction vector
            Vector3 adjVec = ObjectSpeedCache[sensorNumber][ObjectID];
            return new Vector3(adjVec.X * len, adjVec.Y * len, 0);
        }


        /// <summary>
        /// Only sensors named with the "WarnAlgo" prefix carry lane alerts; a control value above 0
        /// sets the matching left, right or middle lane flag.
        /// </summary>
        private void UpdateSettingsAlerts(Sensor sensor)
        {
            // WarnAlgo has different structure / signaling
            if (!sensor.SensorName.StartsWith("WarnAlgo"))
            {
                return;
            }
            settings.AlertLeftLane = 0 < Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Alert_Left"));
            settings.AlertRigthLane = 0 < Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Alert_Right"));
            settings.AlertMiddleLane = 0 < Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Alert_FCW"));
        }


        /// <summary>
        /// The orientation overwrite applies only when enabled and only to interpretation types 4
        /// and 5.
        /// </summary>
        private bool CheckOverwriteOrientation(Sensor sensor)
        {
            return overWriteSensorOrientation && ((4 == sensor.InterpretationType) || (5 == sensor.InterpretationType));
        }

        /// <summary>
        /// Indices outside the list, or a missing list, count as local sensor coordinates.
        /// </summary>
        protected virtual bool SensorUsesGlobalCoordinates(int sensorNr)
        {
            if ((null == sensorUsesGlobalCoordinates)
                || (0 > sensorNr)
                || (sensorUsesGlobalCoordinates.Count <= sensorNr))
            {
                return false;
            }
            return sensorUsesGlobalCoordinates[sensorNr];
        }


        /// <summary>
        /// Converts one sensor's target signals into TargetToDraw entries at drawing index
        /// sensorNumber. Entries are reused by position in the sensor's list and new ones are
        /// appended as needed. Each target goes either to CB rendering or through class, anchor,
        /// coordinate and size steps into the 3D view and the density map. Slots left over
        /// afterwards are deactivated. Any exception ends the update of this sensor silently.
        /// </summary>
        private void UpdateTargetsOfSensor(Sensor sensor, int sensorNumber, long at)
        {
            try
            {
                if (!driveViewControl.SensorPositions.ContainsKey(sensorNumber))
                {
                    return;
                }
                SensorPosition sensorPosition = driveViewControl.SensorPositions[sensorNumber];
                App.Settings.Module.View.SensorDrawingSettings sds = Settings.SensorDrawing[sensorNumber];
                // With target drawing off, every existing target is deactivated and its
                // persistence trail cleared, so nothing stale remains on screen.
                if (!sds.DrawTargets)
                {
                    foreach (TargetToDraw ta in sensorPosition.TargetsToDraw)
                    {
                        ta.IsActive = false;
                        ta.PersistanceList.Clear();
                    }
                    return;
                }
                App.Settings.Module.View.HeightDrawingFilter hdf = (Settings.HeightColorFilter.ContainsKey(sds.HeightFilterID)) ? Settings.HeightColorFilter[sds.HeightFilterID] : null;
                // Item1 is the lengthwise and Item2 the crosswise anchor mode for this sensor.
                Tuple<App.Settings.Module.View.ObjectAnchorLengthwiseModes, App.Settings.Module.View.ObjectAnchorCrosswiseModes> oam = Settings.GetObjectAnchor(sensorNumber);

                // Sensors named with the "CB_Target_2G" prefix are handed to the view's CB
                // rendering instead of being drawn as radar targets.
                bool iscbSensor = sensor.SensorName.StartsWith("CB_Target_2G");
                if (iscbSensor)
                {//hide radar targets and draw positions from CB
                    this.driveViewControl.SetUpCBRendering((int)sensor.SensorNr);
                }
                else
                {
                    UpdateSettingsAlerts(sensor);
                }
                // Ellipses and persistence for this sensor are reset before the new targets are
                // added.
                driveViewControl.ResetEllipsesList(sensorNumber, Settings.ProjectObjects);
                driveViewControl.UpdatePersistenceList(at, sensorNumber);
                bool absADistanceData = !SensorUsesGlobalCoordinates(sensorNumber);
                // A missing format signal becomes -1, which GetObjectClassVersion maps to version
                // -1.
                int objectClassVersion = GetObjectClassVersion(Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Object_data0_format") ?? -1));
                int targetCount = 0;
                foreach (List<Signal> aTarget in sensor.TargetSignals)
                {
                    Vector3 objPos = new Vector3(0, 0, 0);
                    Vector3 objVelo = new Vector3(0, 0, 0);
                    double heading = double.NaN;
                    double speed = double.NaN;
                    double elevation = 0;
                    double azimuth = 0;
                    double distance = 0;
                    float speedRadial = 0;
                    int objectID = -1;
                    int objectClass = -1;
                    int displayClass = -1;
                    float curve = 0f; //Kruemmung
                    float nz = 0;
                    float dx = 1;
                    float dy = 1;
                    float hz = 1;
                    TargetToDraw targetToDraw;
                    // targetCount counts the slots used so far, so each target overwrites an
                    // existing slot or adds a new one.
                    if (sensorPosition.TargetsToDraw.Count <= targetCount)
                    {
                        targetToDraw = new TargetToDraw();
                        sensorPosition.TargetsToDraw.Add(targetToDraw);
                    }
                    else
                    {
                        targetToDraw = sensorPosition.TargetsToDraw[targetCount];
                        targetToDraw.IsActive = true;
                    }
                    targetToDraw.ShowSpeedVector = sds.ShowVelocityVector;
                    bool polar = false;
                    bool withDims = false;
                    // Each signal is matched by any of the names listed, so sensors with different
                    // naming feed the same fields. Values left unread keep the defaults above: a
                    // 1×1×1 size, no heading or speed, class -1.
                    foreach (Signal signal in aTarget)
                    {
                        if (signal.Is("Object_ID"))
                        {
                            targetToDraw.ObjectID = objectID = Convert.ToInt32(signal.Value); //0
                        }
                        else if (signal.Is("Object_Number"))
                        {
                            targetToDraw.ObjectNumber = Convert.ToInt32(signal.Value); //1
                        }
                        else if (signal.Is("Display_Type"))
                        {
                            displayClass = Convert.ToInt32(signal.Value); //2
                        }
                        else if (signal.Is("Object_Class", "Class", "u8_class"))
                        {
                            objectClass = Convert.ToInt32(signal.Value); //3
                        }
                        else if (signal.Is("x_Point", "X_Position", "Object_x_Point1"))
                        {
                            objPos.X = Convert.ToSingle(signal.Value); //4
                        }
                        else if (signal.Is("y_Point", "Y_Position", "Object_y_Point1"))
                        {
                            objPos.Y = Convert.ToSingle(signal.Value); //5
                        }
                        else if (signal.Is("z_Point"))
                        {
                            objPos.Z = Convert.ToSingle(signal.Value); //6
                        }
                        else if (signal.Is("Size"))
                        {
                            hz = Convert.ToSingle(signal.Value); //7
                        }
                        else if (signal.Is("Width"))
                        {
                            dy = Convert.ToSingle(signal.Value); //8
                        }
                        else if (signal.Is("UMRR_Speed_radial", "Speed_Radial"))
                        {
                            speedRadial = Convert.ToSingle(signal.Value); //9
                        }
                        else if (signal.Is("Speed_x"))
                        {
                            objVelo.X = Convert.ToSingle(signal.Value); //10
                        }
                        else if (signal.Is("Speed_y"))
                        {
                            objVelo.Y = Convert.ToSingle(signal.Value);//11
                        }
                        else if (signal.Is("Object_Speed"))
                        {
                            speed = Convert.ToSingle(signal.Value);
                        }
                        else if (signal.Is("Heading_deg"))
                        {
                            // Heading is given in degrees and kept in radians after Angle180180
                            // normalises it.
                            heading = (new Angle180180(Convert.ToSingle(signal.Value))).Rad;
                        }
                        else if (signal.Is("Curve"))
                        {
                            curve = Convert.ToSingle(signal.Value);
                        }
                        else if (signal.Is("Tangent_angle"))
                        {
                            nz = Convert.ToSingle(signal.Value);
                        }
                        else if (signal.Is("UMRR_Angle_el_rad", "Elevation"))
                        {
                            elevation = Convert.ToDouble(signal.Value); //12
                        }
                        else if (signal.Is("UMRR_Angle_az_rad", "Azimuth", "angle"))
                        {
                            azimuth = Convert.ToDouble(signal.Value); //13
                        }
                        else if (signal.Is("Length", "ObjectLength"))
                        {
                            // A length signal means real object dimensions are present, which
                            // enables anchor correction and the length, width, height size order.
                            dx = Convert.ToSingle(signal.Value);//14
                            withDims = true;
                        }
                        else if (signal.Is("UMRR_Range", "Range", "range"))
                        {
                            // A range signal marks the target as polar, so its position is rebuilt
                            // from range, azimuth and elevation later.
                            distance = Convert.ToDouble(signal.Value);
                            polar = true;
                        }
                        else if (5 == sensor.InterpretationType && signal.Is("Track_ID"))
                        {
                            targetToDraw.ObjectNumber = Convert.ToInt32(signal.Value);
                        }

                    }
                    // Such targets are deactivated without advancing targetCount, so the next
                    // target reuses the same slot.
                    if ((polar) && (1 == objectClass) && (4 == sensor.InterpretationType))
                    {
                        // ambiguous data of this sensor type is not drawn
                        targetToDraw.IsActive = false;
                        continue;
                    }

                    #region speed & position
                    // With both speed and heading known, SpeedX is their projection on X;
                    // otherwise it is the Speed_x signal.
                    targetToDraw.SpeedX = (!double.IsNaN(speed) && !double.IsNaN(heading))
                            ? Convert.ToSingle(speed * Math.Cos(heading)) : objVelo.X;
                    targetToDraw.Speed_Radial = speedRadial;
                    targetToDraw.CreatedFromSensorCoordinates = polar;
                    // The adjusted vector also serves as heading for the anchor choice below, so
                    // slow objects keep their last direction.
                    objVelo = adjustSpeed(sensorNumber, targetToDraw.ObjectID, objVelo, speed, heading);
                    Vector3 size;
                    if (withDims)
                    {
                        size = new Vector3(dx, dy, hz);
                        if (!iscbSensor)
                        {
                            // Anchors are judged against the sensor's ground position. Example:
                            // objPos (12,3) with the sensor at (2,3) gives relPos (10,0).
                            Vector3 oRelPos = objPos - sensorPosition.GroundPosition;
                            var cm = getAnchorCrosswise(oam.Item2, oRelPos, objVelo, size);
                            var lm = getAnchorLengthwise(oam.Item1, oRelPos, objVelo, size);
                            objPos = getCenterPosition(cm, lm, objPos, objVelo, size);
                        }
                    }
                    else
                    {
                        // Without a length signal, Size is used as the first dimension and the
                        // height is fixed at 1.
                        size = new Vector3(hz, dy, 1.0f);
                    }
                    if (iscbSensor)
                    {
                        // CB targets are drawn by the CB renderer at the sensor offset plus their
                        // position, so their slot stays inactive while still counted.
                        targetToDraw.IsActive = false;
                        driveViewControl.SetUpCBRendering((int)sensor.SensorNr, targetToDraw.ObjectNumber, size.X,
                                                        sensor.Position.XPosOffset + objPos.X, sensor.Position.YPosOffset + objPos.Y,
                                                        curve, nz, sds.TargetColor, sds.ZoomTargetsFactor);
                        ++targetCount;
                    }
                    else
                    {
                        if (Settings.ObjectClassDrawingSettings.UseDisplayType)
                        {
                            objectClass = displayClass;
                        }
                        // Any object ID gives a provisional class of 100 plus the ID, which
                        // AdjustTargetClass replaces only with a valid class.
                        if (-1 != objectID)
                        {
                            targetToDraw.ObjectClassNumber = 100 + objectID;
                        }
                        #endregion

                        targetToDraw.Dimensions = size;
                        targetToDraw.Color = Color.FromArgb((int)sds.AlphaValue, sds.TargetColor);

                        #region number and text
                        targetToDraw.ObjectNumberDrawingSettings = sds.ObjectNumberSettings.ShowNumber ? sds.ObjectNumberSettings : null;
                        targetToDraw.ObjectIDDrawingSettings = (sds.ObjectIDSettings.ShowNumber && Settings.ShowIDAtObjects) ?
                        sds.ObjectIDSettings : null;
                        targetToDraw.SensorNumberDrawingSettings = sds.SensorNumberSettings.ShowNumber ? sds.SensorNumberSettings : null;
                        targetToDraw.ObjectClassNumberDrawingSettings = sds.ObjectClassNumberSettings.ShowNumber ? sds.ObjectClassNumberSettings : null;
                        targetToDraw.SensorNumber = sensorNumber;
                        // Persistence is in seconds and converted at 10,000,000 ticks per second;
                        // for example 0.5 s adds 5,000,000 ticks to the frame time.
                        targetToDraw.TimeToDieTicks = at + (long)(sds.PersistenceDuration * 10000000);
                        targetToDraw.PersistanceDuration = sds.PersistenceDuration;
                        targetToDraw.ObjectClassVersion = objectClassVersion;
                        AdjustTargetClass(targetToDraw, objectClass, sensorNumber);

                        // AdjustToClass may change size through the ref argument before zoom is
                        // applied.
                        targetToDraw.AdjustToClass(Settings, sds, Settings.TargetDisplayStyle, ref size);
                        #endregion

                        #region position & speed

                        // Polar targets get their position from range, azimuth and negated
                        // elevation. Their velocity is the radial speed along the same angles,
                        // computed only when a speed vector or the speed-based drawing angle needs
                        // it.
                        if ((polar))
                        {//source is sensor coordinates
                            PolarCoordinates pc = PolarCoordinates.CreateRad(distance, azimuth, -elevation);
                            objPos = sensorPosition.SensorCoord2World(pc, CheckOverwriteOrientation(sensor));
                            if (targetToDraw.ShowSpeedVector || Settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
                            {
                                pc.Range = speedRadial;
                                objVelo = sensorPosition.SensorRelCoord2World(pc, CheckOverwriteOrientation(sensor));
                            }
                        }
                        else if (absADistanceData)
                        {
                            objPos = sensorPosition.SensorCoord2World(objPos, false, false);
                            if (targetToDraw.ShowSpeedVector || Settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
                            {
                                objVelo = sensorPosition.SensorRelCoord2World(objVelo, false, false);
                            }
                        }
                        #endregion

                        #region adjust dimensions
                        // Zoom is applied after class adjustment and the coordinate step. A
                        // non-polar target at height 0 is then raised by half its zoomed height.
                        size.Multiply(sds.ZoomTargetsFactor);
                        targetToDraw.Dimensions = size;
                        if ((0 == objPos.Z) && (!targetToDraw.CreatedFromSensorCoordinates))
                        {
                            // shift 3D object from ground to center
                            objPos.Z = size.Z / 2;
                        }
                        #endregion

                        #region update
                        targetToDraw.Translation = objPos;
                        targetToDraw.SpeedVector = objVelo;

                        // The speed label is attached only when a custom number style exists and
                        // speeds are enabled; its ShowNumber flag is switched on in the shared
                        // style.
                        if (null != sds.CustomNumberSettings && Settings.ShowSpeedAtObjects)
                        {
                            targetToDraw.CustomNumberDrawingSettings = sds.CustomNumberSettings;
                            targetToDraw.CustomNumberDrawingSettings.ShowNumber = true;
                            SetCustomNumberValueString(targetToDraw);
                        }
                        else
                        {
                            targetToDraw.CustomNumberDrawingSettings = null;
                        }
                        #endregion

                        #region draw on base map
                        // A height filter, if configured for this sensor, recolours the target by
                        // its final height.
                        Color ocol = (null != hdf)
                            ? hdf.GetColor(targetToDraw.Color, targetToDraw.Translation.Z, true)
                            : targetToDraw.Color;

                        // Update targets density map
                        if ((sds.OptimizedDrawing) || ((!polar) && (Settings.ProjectObjects)))
                        {
                            // make use of adjusted object speed
                            if (Settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
                            {
                                driveViewControl.AddTargetToMap(sensorNumber, targetToDraw.Translation, targetToDraw.Dimensions, ocol, targetToDraw.SpeedVector);

                            }
                            else
                            {
                                driveViewControl.AddTargetToMap(sensorNumber, targetToDraw.Translation, targetToDraw.Dimensions, ocol);
                            }
                        }
                        else if ((true == polar) && (Settings.ProjectObjects))
                        {
                            driveViewControl.CreateAndAddTargetEllipse(sensorNumber, targetToDraw.Translation.X, targetToDraw.Translation.Y, (targetToDraw.Dimensions.X / 2), ocol);
                        }
                        ++targetCount;
                        #endregion
                    }
                }
                // Slots beyond this frame's targets are deactivated unless the list is cleared
                // anyway at the next render.
                if (!sensorPosition.ClearTargetListWithNextRendering)
                {
                    for (int i = targetCount; i < sensorPosition.TargetsToDraw.Count; ++i)
                    {
                        sensorPosition.TargetsToDraw[i].IsActive = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the data as lastData before any check, so even incomplete lists are remembered.
        /// With checkSensorNumber, nothing is drawn until the list is complete and only the
        /// triggered sensor is processed. ownSensorNr advances only for sensors that pass the
        /// filter, so it is the position among accepted sensors.
        /// </summary>
        public virtual void UpdateSensorList(InterpretedCANData interpretedCANData, bool checkSensorNumber)
        {
            if (null == interpretedCANData)
            {
                return;
            }
            try
            {
                lastData = interpretedCANData;
                if (null == interpretedCANData.SensorList)
                {
                    return;
                }
                if (checkSensorNumber && (!interpretedCANData.IsCompletedSensorList))
                {
                    return;

                }
                // The frame time sets persistence deadlines and is 0 when no triggering frame
                // exists.
                long at = interpretedCANData?.TriggerdCANFrame?.TimeStamp ?? 0;

                int ownSensorNr = 0;
                foreach (Sensor sensor in interpretedCANData.SensorList)
                {
                    if ((ownSensorNr >= settings?.SensorDrawing?.Count)
                        || ((sensor.IsInactive)
                        || ((10 <= sensor.UsageType) && (32 > sensor.UsageType))
                            || (checkSensorNumber && ((uint)sensor.SensorNr != interpretedCANData.TriggeredSensorID)))
                            )
                    {
                        continue;
                    }

                    // Update target density map
                    try
                    {
                        // The finally keeps the index advancing even though UpdateTargetsOfSensor
                        // catches its own exceptions.
                        UpdateTargetsOfSensor(sensor, ownSensorNr, at);
                    }
                    finally
                    {
                        ++ownSensorNr;
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Objects made from sensor coordinates with a nonzero radial speed show that speed without
        /// a heading. Others show the vector length and the atan2 heading in degrees. With ego
        /// speed added, ACC adds the ego speed and BSD shows ego minus object. Example: BSD with
        /// ego 20 and object 5 shows 15 m/s in the chosen unit.
        /// </summary>
        protected virtual void SetCustomNumberValueString(TargetToDraw newTargetToDraw)
        {
            Angle180180 targetHeading = null;
            float relationSpeed = 0.0f;
            bool isCbObject = (newTargetToDraw.CreatedFromSensorCoordinates) && (Math.Abs(newTargetToDraw.Speed_Radial) > 0.0001);
            if (isCbObject)
            {
                relationSpeed = newTargetToDraw.Speed_Radial;
            }
            else
            {
                relationSpeed = newTargetToDraw.SpeedVector.Length();
                targetHeading = new Angle180180();
                targetHeading.Rad = Math.Atan2(newTargetToDraw.SpeedVector.Y, newTargetToDraw.SpeedVector.X);
            }
            if (Settings.AddEgoSpeedToObjectSpeed)
            {
                if (App.Settings.Module.View.AutomotiveSettings.AutomotiveApplications.ACC == settings.AutomotiveSettings.AutomotiveApplication)
                {
                    relationSpeed += Settings.AutomotiveSettings.LaneSettings.LaneCalcValues.Speed;
                }
                else if (App.Settings.Module.View.AutomotiveSettings.AutomotiveApplications.BSD == settings.AutomotiveSettings.AutomotiveApplication)
                {
                    relationSpeed = Settings.AutomotiveSettings.LaneSettings.LaneCalcValues.Speed - relationSpeed;
                }
            }
            StringBuilder displayString = new StringBuilder(getSpeedString(relationSpeed, App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit));
            if (!isCbObject)
            {
                displayString.Append(string.Format(" {0:F0}°", Math.Round(targetHeading.Deg)));
            }
            newTargetToDraw.CustomNumberValueString = displayString.ToString();
        }

        /// <summary>
        /// Values up to MinVisibleSpeed in size print as "0". Otherwise m/s is scaled for the
        /// chosen unit and printed with two decimals, for example 10 m/s as "36.00 km/h". Unknown
        /// units fall back to m/s.
        /// </summary>
        private string getSpeedString(float value, App.Settings.Module.App.SpeedUnit unit)
        {
            if (Math.Abs(value) <= MinVisibleSpeed)
            {
                return "0";
            }
            switch (unit)
            {
                case App.Settings.Module.App.SpeedUnit.KilometerPerHour:
                    return (value * 3.6f).ToString("F2") + " km/h";
                case App.Settings.Module.App.SpeedUnit.MilesPerHour:
                    return (value * 2.2374146f).ToString("F2") + " mph";
                default:
                case App.Settings.Module.App.SpeedUnit.MeterPerSecond:
                    return value.ToString("F2") + " m/s";
            }
        }

        /// <summary>
        /// Writes the chosen speed bin to settings, mirrors it in the label and redraws.
        /// </summary>
        private void scrSpeedBin_ValueChanged(object sender, EventArgs e)
        {
            settings.SelectedSpeedBin = scrSpeedBin.Value;
            lbl2DfftSpeedBinValue.Text = settings.SelectedSpeedBin.ToString();
            driveViewControl.Refresh();
        }

        /// <summary>
        /// The transmit beam choice is stored as its integer value; the view redraws even if the
        /// sender is not a beam selector.
        /// </summary>
        private void btn2DfftTxSelect_Click(object sender, EventArgs e)
        {
            var tsb = sender as TargetDraw.Controls.TxBeamSelectorButton;
            if (null != tsb)
            {
                settings.SelectedTxBeam = (int)tsb.SelectedTXBeam;
            }
            driveViewControl.Refresh();
        }
        /// <summary>
        /// Stores the selected sequence step and redraws.
        /// </summary>
        private void cbtn_ButtonPressedEvent(object sender, App.Controls.CycleButtonPressedEventArgs e)
        {
            settings.SelectedSeq = cbtnSeq.SelectedStep;
            driveViewControl.Refresh();
        }

        #region ------------- Target info fields ----------

        /// <summary>
        /// Creates an empty list on first use and returns the stored instance, so callers that add
        /// to it, such as AddDefaultListItems, change the settings directly.
        /// </summary>
        protected List<string> GetTargetInfoFieldLists(string name)
        {
            if (!settings.TargetInfoFieldLists.ContainsKey(name))
            {
                settings.TargetInfoFieldLists.Add(name, new List<string>());
            }
            return settings.TargetInfoFieldLists[name];
        }

        /// <summary>
        /// Replaces the whole field list stored under the name.
        /// </summary>
        private void SetTargetInfoFieldLists(List<string> newList, string name)
        {
            if (!settings.TargetInfoFieldLists.ContainsKey(name))
            {
                settings.TargetInfoFieldLists.Add(name, new List<string>());
            }
            settings.TargetInfoFieldLists[name] = newList;
        }

        /// <summary>
        /// Finds the target types whose display name equals the given name and seeds their default
        /// fields, but only into an empty list, so a user's choice is never overwritten. Types
        /// without defaults are skipped.
        /// </summary>
        private void AddDefaultListItems(string name)
        {
            foreach (string typeName in Enum.GetNames(typeof(DataPro.UMRR.Helper.Target.Types)))
            {
                DataPro.UMRR.Helper.Target.Types type = (DataPro.UMRR.Helper.Target.Types)Enum.Parse(typeof(DataPro.UMRR.Helper.Target.Types), typeName);
                if (!DataPro.UMRR.Helper.Target.getName(type).Equals(name))
                {
                    continue;
                }
                string[] defaultFields;
                switch (type)
                {
                    case DataPro.UMRR.Helper.Target.Types.TargetList0:
                    case DataPro.UMRR.Helper.Target.Types.TargetList1:
                    case DataPro.UMRR.Helper.Target.Types.TargetList2:
                    case DataPro.UMRR.Helper.Target.Types.TargetList3:
                        defaultFields = new string[] { "Status", "AZ Angle [°]", "EL Angle [°]", "Range [m]", "Speed [m/s]", "Level [dB]", "Range0 [m]", "Speed0 [m/s]" };
                        break;
                    case DataPro.UMRR.Helper.Target.Types.SimpleTargetList0:
                    case DataPro.UMRR.Helper.Target.Types.SimpleTargetList1:
                    case DataPro.UMRR.Helper.Target.Types.SimpleTargetList2:
                    case DataPro.UMRR.Helper.Target.Types.SimpleTargetList3:
                        defaultFields = new string[] { "AZ Angle [°]", "EL Angle [°]", "Range [m]", "Speed [m/s]" };
                        break;
                    case DataPro.UMRR.Helper.Target.Types.PeakList:
                        defaultFields = new string[] { "Sequence", "Det-Spec", "Range-Gate [Bin]", "VFFT-Bin [Bin]", "RX-Beam", "RX-Antenna", "Peak Type" };
                        break;
                    case DataPro.UMRR.Helper.Target.Types.DetectionList:
                        defaultFields = new string[] { "f_xPos", "f_yPos", "f_range", "f_speed", "u16_type", "f_az_angle", "f_abs_level_db" };
                        break;
                    case DataPro.UMRR.Helper.Target.Types.ObjectList:
                        defaultFields = new string[] { "f_x", "f_y", "f_z", "f_vx", "f_vy", "f_vz", "f_life_time" };
                        break;
                    case DataPro.UMRR.Helper.Target.Types.PointCloud:
                        defaultFields = new string[] { "X Pos [m]", "Y Pos [m]", "Range [m]", "AZ Angle [°]", "Speed [m/s]", "abs Level [dB]", "sin Az Angle", "cos Az Angle", "u16_type" };
                        break;
                    default:
                        continue;
                }
                List<string> fields = GetTargetInfoFieldLists(name);
                if (0 == fields.Count)
                {
                    fields.AddRange(defaultFields);
                }
            }
        }

        /// <summary>
        /// Both tooltip builders return an empty string.
        /// </summary>
        private string TooltipTargetTextCreator(DataPro.UMRR.Helper.Target t, List<string> fieldSelection, DETECTION_OUTPUT umrrOutput, int sensor_index)
        {
            return new StringBuilder().ToString();
        }

        private string TooltipTargetTextCreator(object sender, TargetToDraw ttd)
        {
            return new StringBuilder().ToString();
        }

        #endregion


        #region ------------- Clean-Up ----------

        /// <summary>
        /// Unhooks all event handlers and clears the sensor drawing list before Settings is set to
        /// null. The 3D control is disposed only after it received null settings. The context menu
        /// unhook casts every top item to ToolStripMenuItem, so only such items may sit in cmsForm.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MainForm.Instance.userLevelChanged -= mainForm_userLevelChanged;
                if (driveViewControl != null)
                {
                    driveViewControl.TargetDoubleClickedEvent -= driveViewControl_TargetDoubleClickedEvent;
                    driveViewControl.TooltipTargetTextEvent -= TooltipTargetTextCreator;
                }
                if (this.btn2DfftTxBeamSelect != null)
                {
                    this.btn2DfftTxBeamSelect.Click -= new System.EventHandler(this.btn2DfftTxSelect_Click);
                    this.btn2DfftTxBeamSelect = null;
                }
                if (settings != null)
                {
                    settings.ResetDataBindings(this);
                    settings.PropertyChanged -= settings_PropertyChanged;
                    HelperMethods.Instance.SetSensorNames(settings.SensorDrawing, null);
                    if (settings.SensorDrawing != null)
                    {
                        settings.SensorDrawing.Clear();
                    }
                }
                lastData = null;
                if (this.cmbChooseViewPos != null)
                {
                    this.cmbChooseViewPos.SelectedIndexChanged -= new System.EventHandler(this.cmbChooseViewPos_SelectedIndexChanged);
                }
                if (components != null)
                {
                    components.Dispose();
                }
                // Runs the setter with null, which unbinds again and passes null to the
                // still-living 3D control.
                Settings = null;
                sensorPositionList.Clear();
                if (driveViewControl != null && !driveViewControl.IsDisposed)
                {
                    driveViewControl.Dispose();
                }
                driveViewControl = null;
                foreach (var item in cmsForm.Items)
                {
                    foreach (var dd in ((ToolStripMenuItem)item).DropDownItems)
                    {
                        ((ToolStripItem)dd).Click -= tssmi_Click;
                    }
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region ----- Designer Content ------

        /// <summary>
        /// Creates the zoom and direction buttons, the view combo, the 2D FFT panel with its
        /// speed-bin scroll bar from 0 to 255 and all-bins box, the sequence button and the
        /// anchored 3D control, and wires their events.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnPlus = new System.Windows.Forms.Button();
            this.btnMinus = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnRight = new System.Windows.Forms.Button();
            this.cmbChooseViewPos = new System.Windows.Forms.ComboBox();
            this.pnl2DFFTControls = new System.Windows.Forms.Panel();
            this.ckbAllSpeedBins = new System.Windows.Forms.CheckBox();
            this.lbl2DfftSpeedBin = new System.Windows.Forms.Label();
            this.scrSpeedBin = new System.Windows.Forms.HScrollBar();
            this.lbl2DfftSpeedBinValue = new System.Windows.Forms.Label();
            this.btn2DfftTxBeamSelect = new SmartFrame.Modules.View.TargetDraw.Controls.TxBeamSelectorButton();
            this.cbtnSeq = new SmartFrame.App.Controls.CycleButton();
            this.driveViewControl = new DriveViewMDXControl();
            this.pnl2DFFTControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnPlus
            // 
            this.btnPlus.Location = new System.Drawing.Point(13, 4);
            this.btnPlus.Name = "btnPlus";
            this.btnPlus.Size = new System.Drawing.Size(22, 23);
            this.btnPlus.TabIndex = 1;
            this.btnPlus.Text = "+";
            this.btnPlus.UseVisualStyleBackColor = true;
            this.btnPlus.Click += new System.EventHandler(this.btnPlus_Click);
            // 
            // btnMinus
            // 
            this.btnMinus.Location = new System.Drawing.Point(41, 4);
            this.btnMinus.Name = "btnMinus";
            this.btnMinus.Size = new System.Drawing.Size(23, 23);
            this.btnMinus.TabIndex = 2;
            this.btnMinus.Text = "-";
            this.btnMinus.UseVisualStyleBackColor = true;
            this.btnMinus.Click += new System.EventHandler(this.btnMinus_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(139, 4);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(23, 23);
            this.btnUp.TabIndex = 4;
            this.btnUp.Text = "^";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnLeft
            // 
            this.btnLeft.Location = new System.Drawing.Point(111, 4);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(22, 23);
            this.btnLeft.TabIndex = 3;
            this.btnLeft.Text = "<";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(198, 4);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(23, 23);
            this.btnDown.TabIndex = 6;
            this.btnDown.Text = "v";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnRight
            // 
            this.btnRight.Location = new System.Drawing.Point(170, 4);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(22, 23);
            this.btnRight.TabIndex = 5;
            this.btnRight.Text = ">";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // cmbChooseViewPos
            // 
            this.cmbChooseViewPos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbChooseViewPos.FormattingEnabled = true;
            this.cmbChooseViewPos.Location = new System.Drawing.Point(259, 4);
            this.cmbChooseViewPos.Name = "cmbChooseViewPos";
            this.cmbChooseViewPos.Size = new System.Drawing.Size(121, 21);
            this.cmbChooseViewPos.TabIndex = 7;
            this.cmbChooseViewPos.DropDown += new System.EventHandler(this.cmbChooseViewPos_DropDown);
            this.cmbChooseViewPos.SelectedIndexChanged += new System.EventHandler(this.cmbChooseViewPos_SelectedIndexChanged);
            // 
            // pnl2DFFTControls
            // 
            this.pnl2DFFTControls.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnl2DFFTControls.Controls.Add(this.ckbAllSpeedBins);
            this.pnl2DFFTControls.Controls.Add(this.lbl2DfftSpeedBin);
            this.pnl2DFFTControls.Controls.Add(this.scrSpeedBin);
            this.pnl2DFFTControls.Controls.Add(this.lbl2DfftSpeedBinValue);
            this.pnl2DFFTControls.Controls.Add(this.btn2DfftTxBeamSelect);
            this.pnl2DFFTControls.Location = new System.Drawing.Point(455, 0);
            this.pnl2DFFTControls.Name = "pnl2DFFTControls";
            this.pnl2DFFTControls.Size = new System.Drawing.Size(372, 29);
            this.pnl2DFFTControls.TabIndex = 8;
            // 
            // ckbAllSpeedBins
            // 
            this.ckbAllSpeedBins.AutoSize = true;
            this.ckbAllSpeedBins.Location = new System.Drawing.Point(325, 7);
            this.ckbAllSpeedBins.Name = "ckbAllSpeedBins";
            this.ckbAllSpeedBins.Size = new System.Drawing.Size(37, 17);
            this.ckbAllSpeedBins.TabIndex = 21;
            this.ckbAllSpeedBins.Text = "All";
            this.ckbAllSpeedBins.UseVisualStyleBackColor = true;
            this.ckbAllSpeedBins.CheckedChanged += new System.EventHandler(this.ckbAllSpeedBins_CheckedChanged);
            // 
            // lbl2DfftSpeedBin
            // 
            this.lbl2DfftSpeedBin.AutoSize = true;
            this.lbl2DfftSpeedBin.Location = new System.Drawing.Point(85, 7);
            this.lbl2DfftSpeedBin.Margin = new System.Windows.Forms.Padding(3, 10, 3, 2);
            this.lbl2DfftSpeedBin.Name = "lbl2DfftSpeedBin";
            this.lbl2DfftSpeedBin.Size = new System.Drawing.Size(83, 13);
            this.lbl2DfftSpeedBin.TabIndex = 19;
            this.lbl2DfftSpeedBin.Text = "DBF-Speed-Bin:";
            // 
            // scrSpeedBin
            // 
            this.scrSpeedBin.LargeChange = 1;
            this.scrSpeedBin.Location = new System.Drawing.Point(165, 6);
            this.scrSpeedBin.Margin = new System.Windows.Forms.Padding(3, 10, 3, 2);
            this.scrSpeedBin.Maximum = 255;
            this.scrSpeedBin.Name = "scrSpeedBin";
            this.scrSpeedBin.Size = new System.Drawing.Size(130, 17);
            this.scrSpeedBin.TabIndex = 18;
            this.scrSpeedBin.ValueChanged += new System.EventHandler(this.scrSpeedBin_ValueChanged);
            // 
            // lbl2DfftSpeedBinValue
            // 
            this.lbl2DfftSpeedBinValue.AutoSize = true;
            this.lbl2DfftSpeedBinValue.Location = new System.Drawing.Point(300, 7);
            this.lbl2DfftSpeedBinValue.Margin = new System.Windows.Forms.Padding(3, 10, 5, 2);
            this.lbl2DfftSpeedBinValue.Name = "lbl2DfftSpeedBinValue";
            this.lbl2DfftSpeedBinValue.Size = new System.Drawing.Size(13, 13);
            this.lbl2DfftSpeedBinValue.TabIndex = 20;
            this.lbl2DfftSpeedBinValue.Text = "0";
            // 
            // btn2DfftTxBeamSelect
            // 
            this.btn2DfftTxBeamSelect.Location = new System.Drawing.Point(3, 3);
            this.btn2DfftTxBeamSelect.Name = "btn2DfftTxBeamSelect";
            this.btn2DfftTxBeamSelect.NofTXBeams = 2;
            this.btn2DfftTxBeamSelect.SelectedTXBeam = SmartFrame.Modules.View.TargetDraw.Controls.TxBeamSelection.Tx0Only;
            this.btn2DfftTxBeamSelect.Size = new System.Drawing.Size(75, 23);
            this.btn2DfftTxBeamSelect.TabIndex = 0;
            this.btn2DfftTxBeamSelect.Text = "Tx0 only";
            this.btn2DfftTxBeamSelect.UseVisualStyleBackColor = true;
            this.btn2DfftTxBeamSelect.Click += new System.EventHandler(this.btn2DfftTxSelect_Click);
            // 
            // cbtnSeq
            // 
            this.cbtnSeq.EveryEnabled = false;
            this.cbtnSeq.EveryFlag = false;
            this.cbtnSeq.IsSelectButton = false;
            this.cbtnSeq.Location = new System.Drawing.Point(392, 4);
            this.cbtnSeq.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
            this.cbtnSeq.MaxStep = 0;
            this.cbtnSeq.MinStep = 0;
            this.cbtnSeq.Name = "cbtnSeq";
            this.cbtnSeq.SelectedStep = 0;
            this.cbtnSeq.Size = new System.Drawing.Size(59, 23);
            this.cbtnSeq.StepWidth = 1;
            this.cbtnSeq.TabIndex = 22;
            this.cbtnSeq.Title = "Seq";
            this.cbtnSeq.ButtonPressedEvent += new System.EventHandler<SmartFrame.App.Controls.CycleButtonPressedEventArgs>(this.cbtn_ButtonPressedEvent);
            // 
            // driveViewControl
            // 
            this.driveViewControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.driveViewControl.BackgroundColor = System.Drawing.Color.Black;
            this.driveViewControl.Location = new System.Drawing.Point(0, 33);
            this.driveViewControl.Name = "driveViewControl";
            this.driveViewControl.Settings = null;
            this.driveViewControl.Size = new System.Drawing.Size(868, 439);
            this.driveViewControl.TabIndex = 0;
            // 
            // TargetDrawForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 472);
            this.Controls.Add(this.cbtnSeq);
            this.Controls.Add(this.pnl2DFFTControls);
            this.Controls.Add(this.cmbChooseViewPos);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.btnMinus);
            this.Controls.Add(this.btnPlus);
            this.Controls.Add(this.driveViewControl);
            this.Name = "TargetDrawForm";
            this.Text = "TargetDrawForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TargetDrawForm_FormClosing);
            this.Load += new System.EventHandler(this.TargetDrawForm_Load);
            this.Resize += new System.EventHandler(this.TargetDrawForm_Resize);
            this.pnl2DFFTControls.ResumeLayout(false);
            this.pnl2DFFTControls.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The 3D drive view used by every drawing and camera call; it is set to null during
        /// Dispose.
        /// </summary>
        protected DriveViewMDXControl driveViewControl;
        protected Button btnPlus;
        protected Button btnMinus;
        protected Button btnUp;
        protected Button btnLeft;
        protected Button btnDown;
        protected Button btnRight;
        protected ComboBox cmbChooseViewPos;
        protected System.Windows.Forms.Panel pnl2DFFTControls;
        private TargetDraw.Controls.TxBeamSelectorButton btn2DfftTxBeamSelect;
        private System.Windows.Forms.Label lbl2DfftSpeedBin;
        private System.Windows.Forms.HScrollBar scrSpeedBin;
        private System.Windows.Forms.Label lbl2DfftSpeedBinValue;
        private System.Windows.Forms.CheckBox ckbAllSpeedBins;
        protected App.Controls.CycleButton cbtnSeq;

        #endregion
    }
}
