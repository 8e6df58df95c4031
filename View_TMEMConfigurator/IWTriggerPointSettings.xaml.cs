/*
 * Edits one trigger point of the TMEM configuration in a WPF user control: the trigger
 * application, the object classes, the relay assignment, the direction, the range or heading
 * limits and the speed and queue limits. Setting TriggerSettings stores its TriggerPointSettings
 * in a dependency property, whose change callback runs UpdateFields to copy the model into the
 * controls. The control handlers write user edits back into TriggerPointSettings and raise
 * UndoRedo COMMIT events with a readable description. The flags isInUpdateRange, isInAppSelChanged
 * and enableObjectClassEventHandling keep changes the code makes itself from being taken as user
 * edits. Lanes, zones, sensors and class mappings are all read through the TMEMControl passed to
 * the constructor.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using HMIUnitConverter = SmartFrame.Util.HMIUnitConverter;
using PredefinedTriggerApps = SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;
using TISFSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings;
using TriggerSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TriggerSettings;
using TriggerPointSettings = SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings;
using SensorObjectClassMapping = SmartFrame.Modules.View.TMConfigurator.SensorObjectClassMapping;
using VectorCalc = SmartFrame.Generic.VectorCalc;
using MappingWrapper = SmartFrame.WPF.Controls.MappingWrapper;
using LocalizationConverter = SmartFrame.Generic.TypeConverters.LocalizationConverter;
using SmartFrame.App.Settings.Module.View;


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    ///     Interaction logic for IWTriggerPointSettings.xaml
    /// </summary>
    public partial class IWTriggerPointSettings : UserControl, IDisposable
    {
        /// <summary>
        /// Localized display names for the predefined trigger applications, read once when the type
        /// is initialized. The constructor pairs each with its PredefinedTriggerApps value and
        /// prefixes ETA and speed trigger in US mode.
        /// </summary>
        internal static readonly string ETA = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsETA;
        internal static readonly string PRESENCE_DETECTION = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsPresenceDetection;
        internal static readonly string QUEUE_LENGTH_MEASURMENT = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsQueueLengthMeasurement;
        internal static readonly string WRONG_DIRECTION = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsWrongDirection;
        internal static readonly string SPEED_TRIGGER = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsSpeedTrigger;
        internal static readonly string CUSTOM = SmartFrameConfigurator.Properties.Resources.stringPredefinedTriggerAppsCustom;

        /// <summary>
        /// Item currently chosen in the application selector. SelectApp writes it, and
        /// IsWrongDirectionSelected and OncbApplicationSelectionChanged read its TriggerApp, so it
        /// must not be null once those run.
        /// </summary>
        public static readonly DependencyProperty SelectedTriggerAppProperty =
            DependencyProperty.Register("SelectedTriggerApp", typeof(TriggerAppItem), typeof(IWTriggerPointSettings),
                new PropertyMetadata(null));

        /// <summary>
        /// Choices for the application selector, filled in the constructor. AdjustQueueAppSelection
        /// later changes IsSelectable on the queue-length entry.
        /// </summary>
        public static readonly DependencyProperty AvailableTriggerAppsProperty =
            DependencyProperty.Register("AvailableTriggerApps", typeof(ObservableList<TriggerAppItem>), typeof(IWTriggerPointSettings),
                new PropertyMetadata(null));

        /// <summary>
        /// The default is one TriggerPointSettings made by CreateTPS at registration, so every
        /// instance shares it until a value is set. WPF runs the change callback only when the new
        /// value differs from the old one.
        /// </summary>
        public static readonly DependencyProperty TriggerPointSettingsProperty =
            DependencyProperty.Register("TriggerPointSettings", typeof(TriggerPointSettings), typeof(IWTriggerPointSettings),
                new PropertyMetadata(TriggerSettings.CreateTPS(), OnTriggerPointSettingsPropertyChanged));

        /// <summary>
        /// Registers localized texts for the three relay trigger modes with LocalizationConverter,
        /// so the mode values that OntbTriggerSettingCheckedChanged cycles through are shown
        /// translated.
        /// </summary>
        static IWTriggerPointSettings()
        {
            LocalizationConverter.AddLocalizableString(TriggerPointSettings.AllTriggerSameRelay, Properties.Resources.str_IWTriggerPointSettings_SameRelay);
            LocalizationConverter.AddLocalizableString(TriggerPointSettings.FromStartRelay, Properties.Resources.str_IWTriggerPointSettings_NextRelay);
            LocalizationConverter.AddLocalizableString(TriggerPointSettings.FromStartRelayNotAssignedOnly, Properties.Resources.str_IWTriggerPointSettings_NextFreeRelay);
        }

        /// <summary>
        /// TMEMControl supplies the settings that tisf, currentLane and the class and relay logic
        /// read. isToolWizard decides whether the signal controls are shown.
        /// </summary>
        public IWTriggerPointSettings(MDXTMEMControl TMEMControl, bool isToolWizard)
        {
            InitializeComponent();

            #region initialize AvailableTriggerApps  (as localized strings)

            // When US_ETA is set, the ETA and speed trigger entries get a prefix and the Custom
            // entry is left out.
            var etaPrefix = MDXTMEMControl.US_ETA
                ? SmartFrameConfigurator.Properties.Resources.prefixUSOneTimeCalc
                : string.Empty;

            // ReSharper disable LocalizableElement
            AvailableTriggerApps = new ObservableList<TriggerAppItem>();
            AvailableTriggerApps.Add(new TriggerAppItem(PredefinedTriggerApps.ETA, etaPrefix + ETA));
            AvailableTriggerApps.Add(new TriggerAppItem(PredefinedTriggerApps.PresenceDetection, PRESENCE_DETECTION));

            AvailableTriggerApps.Add(
                new TriggerAppItem(PredefinedTriggerApps.TaggingQueueLengthMeasurement, QUEUE_LENGTH_MEASURMENT));
            AvailableTriggerApps.Add(
                new TriggerAppItem(PredefinedTriggerApps.TaggingWrongDirection, WRONG_DIRECTION));
            AvailableTriggerApps.Add(new TriggerAppItem(PredefinedTriggerApps.SpeedTrigger, etaPrefix + SPEED_TRIGGER));
            if (!MDXTMEMControl.US_ETA)
            {
                AvailableTriggerApps.Add(new TriggerAppItem(PredefinedTriggerApps.Custom, CUSTOM));
            }

            // Starts with ETA selected. If ETA were missing, SelectApp would fall back to the
            // first selectable entry.
            SelectApp(PredefinedTriggerApps.ETA);

            // ReSharper restore LocalizableElement

            #endregion initialize AvailableTriggerApps  (as localized strings)

            grpClasses.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_ObjectClasses);

            // TMEMControl is stored only here, so nothing that reads tisf or TMEMControl may run
            // earlier in the constructor. InitClassCtrlTTips, further down, depends on it.
            this.TMEMControl = TMEMControl;
            InitializeComponent();

            grpRange.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_RangeOffset + " " +
                                      (HMIUnitConverter.distanceConverter).UnitTextEmbraced);
            // The range slider shows length/height units. Its unit and prefix labels are shrunk to
            // zero width because the group header already carries the unit text.
            rsRangeOffset.TextConverter = HMIUnitConverter.lengthHeightConverter;
            rsRangeOffset.lblUnit.MinWidth = 0;
            rsRangeOffset.lblUnit.Width = 0;
            rsRangeOffset.lblPrefix.MinWidth = 0;
            rsRangeOffset.lblPrefix.Width = 0;
            grpHeading.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_MaxHeadingDiff + " " +
                                      (HMIUnitConverter.angleConverterDeg.UnitTextEmbraced));
            rsMaxHeadingDiff.TextConverter = HMIUnitConverter.angleConverterCoarseDeg;
            rsMaxHeadingDiff.lblUnit.MinWidth = 0;
            rsMaxHeadingDiff.lblUnit.Width = 0;
            rsMaxHeadingDiff.lblPrefix.MinWidth = 0;
            rsMaxHeadingDiff.lblPrefix.Width = 0;
            // Binds the lower speed text box two-way to rsSpeed's LowerValue through a
            // SpeedValueConverter built on the km/h converter. updateUnits later refreshes this
            // binding when the unit changes.
            rsSpeed.LowerValueTxt.SetBinding(TextBox.TextProperty,
                new Binding
                {
                    ElementName = "root",
                    Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverterKMH),
                    Path = new PropertyPath("LowerValue"),
                    Mode = BindingMode.TwoWay
                });
            // Binds the upper speed text box the same way, to UpperValue.
            rsSpeed.UpperValueTxt.SetBinding(TextBox.TextProperty,
                new Binding
                {
                    ElementName = "root",
                    Converter = new SpeedValueConverter(HMIUnitConverter.speedHourConverterKMH),
                    Path = new PropertyPath("UpperValue"),
                    Mode = BindingMode.TwoWay
                });
            rsQueueMaxSpeed.TextConverter = HMIUnitConverter.speedConverterMSOnly;
            rsQueueMaxSpeed.lblUnit.MinWidth = 0;
            rsQueueMaxSpeed.lblUnit.Width = 0;
            rsQueueMaxSpeed.lblPrefix.MinWidth = 0;
            rsQueueMaxSpeed.lblPrefix.Width = 0;
            // The queue minimum length uses the distance converter for both value and description
            // text. Its slider steps by 1 for small changes and by 10 for ticks and large changes.
            rsQueueMinLength.TextConverter = HMIUnitConverter.distanceConverter;
            rsQueueMinLength.DescriptionConverter = HMIUnitConverter.distanceConverter;
            rsQueueMinLength.lblUnit.MinWidth = 0;
            rsQueueMinLength.lblUnit.Width = 0;
            rsQueueMinLength.lblPrefix.MinWidth = 0;
            rsQueueMinLength.lblPrefix.Width = 0;
            rsQueueMinLength.Slider.TickFrequency = 10;
            rsQueueMinLength.Slider.LargeChange = 10;
            rsQueueMinLength.Slider.SmallChange = 1;
            // Needs TMEMControl, so it must stay after the assignment above.
            InitClassCtrlTTips();
            if (!isToolWizard)
            {
                // Hidden, unlike Collapsed, keeps the layout space of the signal label, text box
                // and combo box outside the tool wizard.
                lbSignal.Visibility = tbSignal.Visibility = cbSignal.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A null new value is ignored, so the controls keep showing the previous settings. Any
        /// other value refreshes every field through UpdateFields.
        /// </summary>
        private static void OnTriggerPointSettingsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            ((IWTriggerPointSettings)source)?.UpdateFields();
        }

        protected MDXTMEMControl TMEMControl { get; set; }

        /// <summary>
        /// Null when TMEMControl or its Settings is null. Several callers dereference the result
        /// without checking.
        /// </summary>
        private TISFSettings tisf
        {
            get
            {
                return TMEMControl?.Settings?.TISF;
            }
        }

        /// <summary>
        /// Reads SelectedTriggerApp, so it needs the selection the constructor made through
        /// SelectApp.
        /// </summary>
        private bool IsWrongDirectionSelected
        {
            get { return SelectedTriggerApp.TriggerApp == PredefinedTriggerApps.TaggingWrongDirection; }
        }

        public ObservableList<TriggerAppItem> AvailableTriggerApps
        {
            get { return (ObservableList<TriggerAppItem>)GetValue(AvailableTriggerAppsProperty); }
            set { SetValue(AvailableTriggerAppsProperty, value); }
        }

        public TriggerAppItem SelectedTriggerApp
        {
            get { return (TriggerAppItem)GetValue(SelectedTriggerAppProperty); }
            set { SetValue(SelectedTriggerAppProperty, value); }
        }

        private bool isRangeSliderCheckEnabled = true;

        private bool enableObjectClassEventHandling = true;

        /// <summary>
        /// Also switches range checking on the speed and time offset sliders, so both stay in step
        /// with this flag.
        /// </summary>
        public bool IsRangeSliderCheckEnabled
        {
            get { return isRangeSliderCheckEnabled; }
            set
            {
                isRangeSliderCheckEnabled = value;
                rsSpeed.IsRangeCheckEnabled = value;
                rsTimeOffset.IsRangeCheckEnabled = value;
            }
        }

        /// <summary>
        /// Picks the lane in order: the trigger's own Lane key if tisf accepts it, else the lane of
        /// the zone named by MeasLine if both keys are valid, else null. It is also null when no
        /// TriggerSettings or TMEMControl is set.
        /// </summary>
        private LaneSettings currentLane 
        {
            get
            {
                if (TriggerSettings == null || TMEMControl == null)
                    return null;

                if (tisf.validLaneKey(TriggerSettings.Lane))
                {
                    return tisf.Lanes[TriggerSettings.Lane];
                }
                else if (tisf.validZoneKey(TriggerSettings.MeasLine) && tisf.validLaneKey(tisf.Zones[TriggerSettings.MeasLine].Lane))
                {
                    return tisf.Lanes[tisf.Zones[TriggerSettings.MeasLine].Lane];
                }

                return null;
            }
        }

        /// <summary>
        /// Setting this raises OnTriggerPointSettingsPropertyChanged, which refreshes all controls
        /// from the new settings.
        /// </summary>
        public TriggerPointSettings TriggerPointSettings
        {
            get { return (TriggerPointSettings)GetValue(TriggerPointSettingsProperty); }
            set { SetValue(TriggerPointSettingsProperty, value); }
        }

        private SensorObjectClassMapping ClassMapping { get; set; }


        /// <summary>
        ///     Don't cast <see cref="TriggerSettings" /> to other types,
        ///     because it leads to a destroyed underlying instance.
        /// </summary>
        public virtual TriggerSettings TriggerSettings
        {
            get { return triggerSettings; }
            set
            {
                triggerSettings = value;
                // A null TriggerSettings falls back to a fresh default from CreateTPS. The
                // property change callback therefore runs UpdateFields before AdjustForSensor. If
                // AdjustForSensor changes UsedClasses, its setter syncs the class buttons again
                // against the new mapping.
                TriggerPointSettings = triggerSettings?.TriggerPointSettings ?? TriggerSettings.CreateTPS();
                if (triggerSettings != null)
                {
                    AdjustForSensor(triggerSettings.Sensor);
                }
            }
        }
        
        /// <summary>
        /// Call whenever the trigger's sensor changes. It updates the visible object classes and
        /// whether queue-length measurement can be chosen for that sensor.
        /// </summary>
        public void AdjustForSensor(int sensorKey)
        {
            AdjustUsedClasses(sensorKey);
            AdjustQueueAppSelection(sensorKey);
        }

        private void AdjustQueueAppSelection(int sensorKey)
        {
            // The queue-length entry stays in the list but is only selectable when TMEMControl
            // allows the queue app for this sensor.
            var app = AvailableTriggerApps.FirstOrDefault(a => a.TriggerApp == PredefinedTriggerApps.TaggingQueueLengthMeasurement);
            if (app != null) app.IsSelectable = TMEMControl.CanSetQueueLengthApp(sensorKey);
        }

        private void AdjustUsedClasses(int sensorKey)
        {
            // For a valid sensor, the class mapping is fetched. If none exists yet, it is created
            // with InitUsedClasses(sensorKey, -1) and fetched again. For an invalid sensor, the
            // mapping is cleared, UsedClasses becomes 0 and every class button collapses.
            if (tisf.validSensorKey(sensorKey))
            {
                ClassMapping = TMEMControl.Settings.ClassManager.getMapping(sensorKey);
                if (ClassMapping == null)
                {
                    TMEMControl.Settings.InitUsedClasses(sensorKey, -1);
                    ClassMapping = TMEMControl.Settings.ClassManager.getMapping(sensorKey);
                }
            }
            else
                ClassMapping = null;
            UsedClasses = ClassMapping?.UsedVirtualClasses ?? 0;
        }

        /// <summary>
        /// Text block supplied by the host. OnRelayMappingChanged writes its relay warning here
        /// without a null check.
        /// </summary>
        public TextBlock ItemInfo { get; set; }

        /// <summary>
        /// Copies the whole model into the controls in a fixed order: classes and application,
        /// relay, direction, range/heading, then speed and queue.
        /// </summary>
        public void UpdateFields()
        {
            setObjectClassesCheckedStateAndTriggerApp();
            setSelectedRelay();
            setDirection();
            UpdateRangeHeadingOffset();
            UpdateSpeedAndQueueLimits();

            // Walks all 4 relay boards × 16 relays of the matrix and sets OnOnly on every cell.
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 16; col++)
                {
                    rmRelay.Matrix.Matrix[row][col].OnOnly = true;
                }
            }
        }

        public void UpdateRangeHeadingOffset()
        {
            try
            {
                // While this flag is set, RangeOffset_ValueChanged ignores the slider value
                // changes made below.
                isInUpdateRange = true;
                // Wrong direction reuses the range slider for the minimum mileage (range 0 to 500,
                // distance units) and shows the maximum heading difference.
                if (IsWrongDirectionSelected)
                {
                    var offset = TriggerPointSettings.WDMinMileage;
                    rsRangeOffset.TextConverter = HMIUnitConverter.distanceConverter;
                    rsRangeOffset.Max = 500;
                    rsRangeOffset.Min = 0;
                    rsRangeOffset.Value = offset;
                    rsMaxHeadingDiff.Value = TriggerPointSettings.WDMaxHeadingDifference;
                 }
                else
                {
                    // Max/Min von Length
                    double length = 0d;

                    // Otherwise the slider shows RangeOffsetMin in length/height units, bounded by
                    // the length of the trigger's measurement zone.
                    rsRangeOffset.TextConverter = HMIUnitConverter.lengthHeightConverter;
                    var offset = TriggerPointSettings.RangeOffsetMin;
                    ZoneSettings zone = TriggerSettings != null && tisf.validZoneKey(TriggerSettings.MeasLine) ? tisf.Zones[TriggerSettings.MeasLine] : null;
                    if (zone != null)
                    {
                        // With a resolvable lane, the bound is the zone's RangeAhead. Without one,
                        // it is the polyline length of the zone's nodes.
                        if (currentLane != null)
                        {
                            length = zone.RangeAhead;
                        }
                        else
                        {
                            length = VectorCalc.getLength(zone.getNodes(tisf, TMEMControl.Settings.TISFConfiguration));
                        }
                        const double min = 0d;
                        // Keeps Min ≤ Max whatever the sign. A length of 40 gives the range 0 to
                        // 40, while -5 gives Min -5 and Max 0.
                        if (min <= length)
                        {
                            rsRangeOffset.Max = length;
                            rsRangeOffset.Min = min;
                        }
                        else
                        {
                            rsRangeOffset.Max = min;
                            rsRangeOffset.Min = length;
                        }
                    }
                    // With no zone, the slider keeps its previous bounds and only the value is
                    // updated.
                    rsRangeOffset.Value = offset;
                }
            }
            catch { }
            finally
            {
                // The flag is cleared even when an exception interrupted the update, so later user
                // edits are still taken.
                isInUpdateRange = false;
            }
        }

        public void UpdateSpeedAndQueueLimits()
        {
            // Caps the speed range at 320, then loads the queue limits and refreshes unit texts
            // and converters.
            rsSpeed.Maximum = 320;
            rsQueueMaxSpeed.Value = TriggerPointSettings.QueueMaxSpeed;
            rsQueueMinLength.Value = TriggerPointSettings.QueueMinLength;
            updateUnits();
        }

        /// <summary>
        /// Bit i of the mask enables board i / 16, relay i % 16, starting with the least
        /// significant bit. For example, 0x11 makes relays 0 and 4 of board 0 available and all
        /// others unavailable.
        /// </summary>
        public ulong AvailableRelays
        {
            set
            {
                var field = value;
                for (var relayBoard = 0; relayBoard < 4; relayBoard++)
                {
                    for (var relay = 0; relay < 16; relay++)
                    {
                        rmRelay.Matrix.Matrix[relayBoard][relay].Available = (field & 0x1) == 0x1;
                        field >>= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Same bit layout as AvailableRelays, marking relays that are already mapped to other
        /// triggers.
        /// </summary>
        public ulong UsedRelays
        {
            set
            {
                var field = value;
                for (var relayBoard = 0; relayBoard < 4; relayBoard++)
                {
                    for (var relay = 0; relay < 16; relay++)
                    {
                        rmRelay.Matrix.Matrix[relayBoard][relay].MappedElsewhere = (field & 0x1) == 0x1;
                        field >>= 1;
                    }
                }
            }
        }

        #region private methods and delegates

        private void setDirection()
        {
            // SpeedDir 1 is shown as checked. Any other value is shown as unchecked.
            tbDirection.IsChecked = (TriggerPointSettings.SpeedDir == 1);
        }

        private void OntbDirectionCheckedChanged(object sender, RoutedEventArgs e)
        {
            // The indeterminate state of a three-state toggle is ignored. Otherwise checked stores
            // SpeedDir 1 and unchecked stores 0.
            if (tbDirection.IsChecked == null) return;

            TriggerPointSettings.SpeedDir = tbDirection.IsChecked.Value ? 1 : 0;
            if (TriggerPointSettings != null)
                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.polygonType_Direction);
        }

        private void OntbTriggerSettingCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Each click moves one step through the cycle AllTriggerSameRelay → FromStartRelay →
            // FromStartRelayNotAssignedOnly → AllTriggerSameRelay. Any unknown value restarts at
            // AllTriggerSameRelay. No undo event is raised for this change.
            if (TriggerPointSettings.AllTriggerSameRelay.Equals(TriggerPointSettings.TriggerSetting))
                TriggerPointSettings.TriggerSetting = TriggerPointSettings.FromStartRelay;
            else if (TriggerPointSettings.FromStartRelay.Equals(TriggerPointSettings.TriggerSetting))
                TriggerPointSettings.TriggerSetting = TriggerPointSettings.FromStartRelayNotAssignedOnly;
            else
                TriggerPointSettings.TriggerSetting = TriggerPointSettings.AllTriggerSameRelay;
        }

        private void setSelectedRelay()
        {
            // -1 means no relay, and the matrix is cleared. Otherwise the index is split into
            // board and relay, so 37 marks Matrix[2][5]. Other cells are not cleared first.
            var relay = TriggerPointSettings.AssignedToRelay;
            if (relay == -1)
                rmRelay.Matrix.ClearMatrix();
            else
                rmRelay.Matrix.Matrix[relay / 16][relay % 16].Mapped = true;
        }

        private void OnRelayMappingChanged(object sender, RoutedEventArgs arg)
        {
            // Only events coming from a matrix cell wrapper are handled.
            var wrapper = arg.OriginalSource as MappingWrapper;
            if (wrapper == null)
                return;

            // A mapped cell gives row × 16 + column, so row 2, column 5 gives 37. An unmapped cell
            // gives -1.
            var value = wrapper.Mapped ? (wrapper.RowIndex * 16) + wrapper.ColumnIndex : -1;
            
            if (value != TriggerPointSettings.AssignedToRelay)
            {
                var sensorKey = TriggerSettings?.Sensor ?? -1;

                // With a valid sensor and trigger, the sensor must allow moving from the old relay
                // to the new one. If it refuses, the matrix is reset from the model, a warning
                // goes to ItemInfo and nothing is stored.
                if (tisf.validSensorKey(sensorKey) && tisf.validTriggerKey(TriggerSettings.Key))
                {
                    var sensor = TMEMControl.getSensorData(sensorKey);

                    if (!sensor.canChangeRelayAssignment(TriggerPointSettings.AssignedToRelay, value))
                    {
                        setSelectedRelay();
                        ItemInfo.Text = Properties.Resources.IW_Triggers_WarningCannotReassignRelays;
                        return;
                    }

                    // The old assignment is removed before the new one is added, so the sensor's
                    // relay bookkeeping follows the change.
                    sensor.delRelayAssignment(TriggerPointSettings.AssignedToRelay);
                    sensor.addRelayAssignment(value);
                }

                TriggerPointSettings.AssignedToRelay = value;

                // Runs with the new relay value, or -1 when the cell was cleared, after the model
                // has been updated.
                tisf.ActivateBIUForSensorRelays(sensorKey, value);

                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Assignment + ": " + Properties.Resources.ctxMenu_TWRelays);
            }
        }

        /// <summary>
        /// Gives each class button whose index is an active class its class name as tooltip.
        /// Nothing happens when no settings are available yet.
        /// </summary>
        private void InitClassCtrlTTips()
        {
            var classes = TMEMControl?.Settings?.getActiveClasses();
            if (classes == null)
                return;

            for (int i = 0; i < 16; i++)
            {
                ToggleButton button = getclassControl(i);
                if (button != null && classes.ContainsKey(i))
                {
                    var className = TMEMControl.Settings.getClassName(classes[i].ClassID);
                    if (!String.IsNullOrWhiteSpace(className))
                    {
                        button.ToolTip = className;
                    }
                }
            }
        }

        private ToggleButton getclassControl(int nb)
        {
            // Maps a virtual class index to its toggle button according to VirtualClassVersion.
            // Version 1 uses indices 0–13 and includes Truck, with Car at 3. Version 2 uses 0–12
            // without Truck, with Motorcycle at 3 and Car at 4. Any other index or version gives
            // null.
            switch (SensorObjectClassMapping.VirtualClassVersion)
            {
                case 1:
                    switch (nb)
                    {
                        case 0:
                            return ObjectClassUndefined;
                        case 1:
                            return ObjectClassPedestrian;
                        case 2:
                            return ObjectClassBicycle;
                        case 3:
                            return ObjectClassCar;
                        case 4:
                            return ObjectClassTruck;
                        case 5:
                            return ObjectClassMotorcycle;
                        case 6:
                            return ObjectClassCarTrailer;
                        case 7:
                            return ObjectClassVan;
                        case 8:
                            return ObjectClassShortTruck;
                        case 9:
                            return ObjectClassLongTruck;
                        case 10:
                            return ObjectClassTruckTrailer;
                        case 11:
                            return ObjectClassArticTruck;
                        case 12:
                            return ObjectClassBus;
                        case 13:
                            return ObjectClassSUV;
                    }
                    break;

                case 2:
                    switch (nb)
                    {
                        case 0:
                            return ObjectClassUndefined;
                        case 1:
                            return ObjectClassPedestrian;
                        case 2:
                            return ObjectClassBicycle;
                        case 3:
                            return ObjectClassMotorcycle;
                        case 4:
                            return ObjectClassCar;
                        case 5:
                            return ObjectClassCarTrailer;
                        case 6:
                            return ObjectClassVan;
                        case 7:
                            return ObjectClassShortTruck;
                        case 8:
                            return ObjectClassLongTruck;
                        case 9:
                            return ObjectClassTruckTrailer;
                        case 10:
                            return ObjectClassArticTruck;
                        case 11:
                            return ObjectClassBus;
                        case 12:
                            return ObjectClassSUV;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Bit mask of virtual classes the sensor uses. Assigning an equal value does nothing. A
        /// new value rebuilds button visibility and checked state.
        /// </summary>
        private ushort UsedClasses
        {
            get { return _usedClasses; }
            set
            {
                if (value == _usedClasses)
                    return;

                _usedClasses = value;
                UpdateClassesVisibilityAndCheck();
            }
        }

        private void UpdateClassesVisibilityAndCheck()
        {
            // Collapses every class button first, so only classes in the current mask end up
            // visible.
            ObjectClassUndefined.Visibility = ObjectClassPedestrian.Visibility = ObjectClassBicycle.Visibility = ObjectClassMotorcycle.Visibility = ObjectClassCar.Visibility =
            ObjectClassTruck.Visibility = ObjectClassSUV.Visibility = ObjectClassVan.Visibility = ObjectClassCarTrailer.Visibility = ObjectClassShortTruck.Visibility = ObjectClassLongTruck.Visibility =
            ObjectClassTruckTrailer.Visibility = ObjectClassBus.Visibility = ObjectClassArticTruck.Visibility = Visibility.Collapsed;

            // For example, a mask of 0b1011 shows the buttons for indices 0, 1 and 3 under the
            // current class version.
            for (int i = 0; i < 16; i++)
            {
                if (_usedClasses.IsBitSet(i))
                {
                    ToggleButton classControl = getclassControl(i);
                    if (classControl != null)
                    {
                        classControl.Visibility = Visibility.Visible;
                    }
                }
            }
            setObjectClassesCheckedStateAndTriggerApp();
        }

        /// <summary>
        /// True when every used class has its button checked. Unused indices and indices without a
        /// button count as checked. With mask 0b11, button 0 checked and button 1 unchecked, the
        /// result is false.
        /// </summary>
        private bool AreAllObjectClassesChecked
        {
            get
            {
                bool allSet = true;
                for (int i = 0; i < 16; i++)
                {
                    var rb = getclassControl(i);
                    allSet = allSet && (!_usedClasses.IsBitSet(i) || (rb?.IsChecked ?? true));
                }
                return allSet;
            }
            set 
            {
                // Checks the button of every used class.
                for (int i = 0; i < 16; i++)
                {
                    var rb = getclassControl(i);
                    if (rb != null && _usedClasses.IsBitSet(i))
                        rb.IsChecked = true;
                }
            }
        }

        private void OnObjectClassesChecked(object sender, RoutedEventArgs e)
        {
            // Stops re-entry while this handler or setObjectClassesCheckedStateAndTriggerApp
            // changes IsChecked itself. The IsInitialized check skips events raised while the
            // control is still being built.
            if (!enableObjectClassEventHandling)
                return;

            if (!this.IsInitialized)
                return;

            enableObjectClassEventHandling = false;

            // The "All" button drives the single buttons. Otherwise the "All" state is recomputed
            // from the single buttons.
            if (sender == ObjectClassesAll)
                AreAllObjectClassesChecked = ObjectClassesAll.IsChecked.Value;
            else
                ObjectClassesAll.IsChecked = AreAllObjectClassesChecked;

            updateSelectedClasses();
            enableObjectClassEventHandling = true;

            if (TriggerPointSettings != null)
                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                                   SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.IWTriggerPoint_ObjectClasses);
        }

        private void updateSelectedClasses()
        {
            // The current application is read before the bits are rebuilt, so a class change keeps
            // it.
            var oldApp = TriggerPointSettings.GetApp(TriggerPointSettings.GetObjectClassAndTriggerAppBits());

            int bits = 0;
            // Builds a 16-bit class mask from the buttons. Indices without a button count as set.
            for (int i = 0; i < 16; i++)
            {
                CalcUtil.UpdateBit(ref bits, i, getclassControl(i)?.IsChecked ?? true);
            }

            // Passes the mask through the sensor's extended virtual map and keeps only the classes
            // the sensor uses. Without a mapping, both steps leave the mask unchanged.
            bits = ClassMapping?.ExtendedVirtualMap(bits) ?? bits;
            bits &= ClassMapping?.UsedVirtualClasses ?? bits;

            TriggerPointSettings.BitsToVehicleClassListAndTriggerApp(TriggerPointSettings.GetPersistanceBitsClasses(bits) | TriggerPointSettings.GetBitsApp(oldApp));
        }

        private void setObjectClassesCheckedStateAndTriggerApp()
        {
            // Reverse of updateSelectedClasses: copies the stored class bits, mapped through the
            // sensor mapping, into the buttons. Event handling stays off meanwhile, so none of
            // these changes is stored back or raises undo events.
            var bits = TriggerPointSettings.GetObjectClassAndTriggerAppBits();
            enableObjectClassEventHandling = false;

            int classes = TriggerPointSettings.GetClassesBits(bits);
            classes = ClassMapping?.ExtendedVirtualMap(classes) ?? classes;

            for (int i = 0; i < 16; i++)
            {
                var c = getclassControl(i);
                if (c != null)
                {
                    c.IsChecked = classes.IsBitSet(i);
                }
            }
            ObjectClassesAll.IsChecked = AreAllObjectClassesChecked;
            enableObjectClassEventHandling = true;
            // Selects the application last, after the class buttons and the "All" state are set.
            SelectApp(TriggerPointSettings.GetApp(bits));
        }

        public void SelectApp(PredefinedTriggerApps app)
        {
            // Falls back to the first selectable entry when the application is not in the list,
            // for example Custom in US mode. The selection is null if no entry is selectable.
            var selectedAppItem = AvailableTriggerApps.FirstOrDefault(a => a.TriggerApp == app);
            if (selectedAppItem == null)
                selectedAppItem = AvailableTriggerApps.FirstOrDefault(a => a.IsSelectable);
            SelectedTriggerApp = selectedAppItem;
        }

        protected static int selectionToBit(PredefinedTriggerApps app)
        {
            // Shifts the application value into the bits above the low byte. For example, 2
            // becomes 512.
            return (int)app << 8;
        }


        private void OncbApplicationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedTriggerApp is read before the guard, so it must be non-null when the
            // selection changes.
            var app = SelectedTriggerApp.TriggerApp;

            try
            {
                if (isInAppSelChanged)
                    return;

                isInAppSelChanged = true;
                // Only a real change rewrites the model. The class bits are kept, the application
                // bits are replaced, the controls are adapted and an undo commit is raised.
                if (TriggerPointSettings.PredefinedTriggerApp != app)
                {
                    var classes = TriggerPointSettings.GetClassesBits(TriggerPointSettings.GetObjectClassAndTriggerAppBits());
                    TriggerPointSettings.BitsToVehicleClassListAndTriggerApp(TriggerPointSettings.GetPersistanceBitsClasses(classes) | TriggerPointSettings.GetBitsApp(app));
                    AdjustToApplication(app);
                    RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Assignment + ": " + Properties.Resources.IWTriggerPoint_FunctionPrefx);
                }
            }
            catch { }
            finally
            {
                // Also adapts the controls when the model already held this application but they
                // were last set up for another one, such as after SelectApp loaded a stored value.
                if(setTriggerApp != app)
                    AdjustToApplication(app);
                isInAppSelChanged = false;
            }
        }

        /// <summary>
        /// hides/shows controls appropriate for the selected application
        /// in the base class: ETA
        /// derived class may override for other predefined applications
        /// parameter application is a new configured application, which should better be used as value of the combobox SelectedTriggerApp 
        /// </summary>
        protected virtual void AdjustToApplication(PredefinedTriggerApps app)
        {
            // Shows the speed group for Custom, speed trigger and wrong direction. Heading and
            // range appear only for wrong direction, time offset for Custom and ETA, and the queue
            // groups only for queue measurement, which hides the class group.
            bool isETA = app == PredefinedTriggerApps.ETA;
            bool isQueueMeasurement = app == PredefinedTriggerApps.TaggingQueueLengthMeasurement;
            bool isWrongDirection = app == PredefinedTriggerApps.TaggingWrongDirection;
            bool isSpeed = app == PredefinedTriggerApps.SpeedTrigger;
            bool isCustom = TriggerPointSettings.isCustomApp(app);

            gbSpeed.Visibility = (isCustom || isSpeed || isWrongDirection) ? Visibility.Visible : Visibility.Collapsed;
            tbDirection.Visibility = !isWrongDirection ? Visibility.Visible : Visibility.Collapsed;
            grpHeading.Visibility = grpRange.Visibility = isWrongDirection ? Visibility.Visible : Visibility.Collapsed;
            gbTimeOffset.Visibility = (isCustom || isETA) ? Visibility.Visible : Visibility.Collapsed;
            tbDirection.Visibility = (isCustom || isSpeed) ? Visibility.Visible : Visibility.Collapsed;
            grpClasses.Visibility = !isQueueMeasurement ? Visibility.Visible : Visibility.Collapsed;
            grpQueueMaxSpeed.Visibility = grpQueueMinLength.Visibility = (isQueueMeasurement) ? Visibility.Visible : Visibility.Collapsed;
            if (isWrongDirection)
            {
                // Wrong direction needs the lane's traffic direction types checked, using the lane
                // resolved through currentLane.
                tisf.checkUpdateTrafficDirectionTypes(currentLane);
            }

            // For ETA outside US mode, the range slider is first set to 0, and then the range,
            // heading, speed and queue controls are refreshed from the model.
            if (isETA && !MDXTMEMControl.US_ETA)
                rsRangeOffset.Value = 0;

            UpdateRangeHeadingOffset();
            UpdateSpeedAndQueueLimits();

            // Records the application the controls were last set up for.
            // OncbApplicationSelectionChanged compares against it.
            setTriggerApp = app;
        }

        /// <summary>
        /// If the length unit is changed elsewhere -> adjust the <see cref="rsQueueMinLength"/> units
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of GlobalLengthUnit triggers a refresh. The handler has to be
            // subscribed to the unit converter's notifications from outside.
            if (e.PropertyName.Equals(nameof(HMIUnitConverter.GlobalLengthUnit)))
            {
                UpdateSpeedAndQueueLimits();
            }
        }

        /// <summary>
        /// updates the displayed strings for speed and mileage from the unit configured for speed and
        /// </summary>
        private void updateUnits()
        {
            // Rebuilds every group header with the current unit text. The range header reads
            // minimum mileage or range offset depending on whether wrong direction is selected.
            gbSpeed.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_Speed + " " +
                                    HMIUnitConverter.speedHourConverter.UnitTextEmbraced);
            grpRange.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader((IsWrongDirectionSelected
                                             ? Properties.Resources.IWTriggerPoint_MinMileage
                                             : Properties.Resources.IWTriggerPoint_RangeOffset) + " " +
                                      ((HMIUnitConverter.distanceConverter).UnitTextEmbraced));
            grpHeading.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_MaxHeadingDiff + " " +
                                      (HMIUnitConverter.angleConverterDeg.UnitTextEmbraced));

            grpQueueMaxSpeed.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_QueueMaxSpeedHeader + " " +
                                      (HMIUnitConverter.speedConverterMSOnly.UnitTextEmbraced));
            grpQueueMinLength.Header =
                SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IWTriggerPoint_QueueMinLengthHeader + " " +
                                      (HMIUnitConverter.distanceConverter.UnitTextEmbraced));
            // The slider maximum depends on whether metric units are active. The RefreshHMI calls
            // then redraw the sliders in the new unit.
            rsQueueMinLength.Max = HMIUnitConverter.isMetricSystem ? 255 : 243.84;
            rsQueueMinLength.RefreshHMI();
            rsQueueMaxSpeed.RefreshHMI();
            rsRangeOffset.RefreshHMI();
            // Re-runs the speed converters so the text boxes show the current speed unit.
            rsSpeed.LowerValueTxt.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            rsSpeed.UpperValueTxt.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
        }

        public virtual void UpdateControls()
        {
            // Uses PresenceDetection when no settings are present, then re-syncs direction, relay,
            // classes and units.
            AdjustToApplication(TriggerPointSettings?.PredefinedTriggerApp ?? PredefinedTriggerApps.PresenceDetection);
            setDirection();
            setSelectedRelay();
            setObjectClassesCheckedStateAndTriggerApp();
            updateUnits();
        }
        #endregion

        #region IDispose implementation

        /// <summary>
        /// IsDisposed Indicator
        /// </summary>
        public bool IsDisposed
        {
            // True once Dispose has run.
            get { return disposedValue; }
        }

        #region IDisposable Support

        // IsDisposed flag, redundant calls
        private bool disposedValue = false;

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The relay matrix is disposed and released only once. Later calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    if (rmRelay != null)
                    {
                        rmRelay.Dispose();
                        rmRelay = null;
                    }
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Runs the disposing path, which releases the relay matrix.
            Dispose(true);
        }
        #endregion

        #endregion

        #region Undo/Redo handling
        private void OnRangeSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the speed and time offset sliders produce an undo entry here. The message
            // combines the group header with the lower and upper text, such as "header 10<->50".
            string message = string.Empty;

            if (sender == rsSpeed)
            {
                message = gbSpeed.Header + " " + rsSpeed.LowerValueTxt.Text + "<->" + rsSpeed.UpperValueTxt.Text;
            }
            else if (sender == rsTimeOffset)
            {
                message = gbTimeOffset.Header + " " + rsTimeOffset.LowerValueTxt.Text + "<->" + rsTimeOffset.UpperValueTxt.Text;
            }

            if (!String.IsNullOrEmpty(message))
                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + message);
        }

        private void RaiseUndoRedoEvent(object sender, UndoRedoEventArgs.UndoRedoCommands command, String description)
        {
            // The event's sender is always this control. Nothing is raised when no one is
            // subscribed.
            UndoRedo?.Invoke(this, new UndoRedoEventArgs(command, description));
        }

        public event UndoRedoEventHandler UndoRedo;
        private TriggerSettings triggerSettings;
        /// <summary>
        /// Set while UpdateRangeHeadingOffset moves the range slider, so RangeOffset_ValueChanged
        /// ignores those changes.
        /// </summary>
        private bool isInUpdateRange;
        private ushort _usedClasses;
        /// <summary>
        /// Set while OncbApplicationSelectionChanged runs, to block nested selection changes.
        /// </summary>
        private bool isInAppSelChanged;
        /// <summary>
        /// Application for which AdjustToApplication last set up the controls.
        /// </summary>
        private PredefinedTriggerApps setTriggerApp;

        #endregion

        private void RangeOffset_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Value changes made by UpdateRangeHeadingOffset are not stored or added to undo.
            if (isInUpdateRange)
                return;

            float offset = Convert.ToSingle(rsRangeOffset.Value);

            if (IsWrongDirectionSelected) //use same control as for offset for the wrong direction minimum mileage
            {
                // Changes smaller than 0.1 are ignored. A stored 10.0 and a slider value of 10.05
                // leave the model untouched and raise no undo event.
                if(Math.Abs(TriggerPointSettings.WDMinMileage - offset) < 0.1f)
                    return;

                TriggerPointSettings.WDMinMileage = offset;

                var text = Properties.Resources.IWTriggerPoint_MinMileage + " " + HMIUnitConverter.distanceConverter.ConvertToString(offset);
                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                    SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + text);
            }
            else
            {
                // Outside wrong direction, the same slider edits RangeOffsetMin, again ignoring
                // differences below 0.1, and the undo text uses length/height units.
                if (Math.Abs(TriggerPointSettings.RangeOffsetMin - offset) < 0.1f)
                    return;

                TriggerPointSettings.RangeOffsetMin = offset;

                string message = Properties.Resources.IWTriggerPoint_RangeOffset + " " + HMIUnitConverter.lengthHeightConverter.ConvertToString(offset);
                RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                    SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + message);
            }
        }

        private void QueueMaxSpeed_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Stores the queue maximum speed only when it differs by at least 0.1 from the model,
            // then commits an undo entry with the value shown in m/s units.
            var maxSpeed = Convert.ToSingle(rsQueueMaxSpeed.Value);

            if (Math.Abs(TriggerPointSettings.QueueMaxSpeed - maxSpeed) < 0.1f)
                return;

            TriggerPointSettings.QueueMaxSpeed = maxSpeed;

            string message = Properties.Resources.IWTriggerPoint_QueueMaxSpeedHeader + " " + HMIUnitConverter.speedConverterMSOnly.ConvertToString(maxSpeed);
            RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + message);
        }

        private void QueueMinLength_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Same pattern for the queue minimum length, with the undo text shown in distance
            // units.
            var minLength = Convert.ToSingle(rsQueueMinLength.Value);

            if (Math.Abs(TriggerPointSettings.QueueMinLength - minLength) < 0.1f)
                return;

            TriggerPointSettings.QueueMinLength = minLength;

            string message = Properties.Resources.IWTriggerPoint_QueueMinLengthHeader + " " + HMIUnitConverter.distanceConverter.ConvertToString(minLength);
            RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + message);
        }

        private void MaxHeading_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Same pattern for the wrong-direction maximum heading difference, with the undo text
            // shown in coarse degrees.
            var offset = Convert.ToSingle(rsMaxHeadingDiff.Value);

            if (Math.Abs(TriggerPointSettings.WDMaxHeadingDifference - offset) < 0.1f)
                return;

            TriggerPointSettings.WDMaxHeadingDifference = offset;

            var text = Properties.Resources.IWTriggerPoint_MaxHeadingDiff + " " + HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(offset);
            RaiseUndoRedoEvent(TriggerPointSettings, UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + text);
        }
    }
}
