/*
 * Lets the user edit, check and push the Ethernet settings of the configured sensors, ComHubs and
 * cameras, and the static UDP IP mapping of one chosen sensor. Entering the page sets up hardware
 * proxies for the active sensors. init then rebuilds the wrapper lists from the shared TISF
 * settings and from the connection settings found on the network, and starts a one-second timer
 * that refreshes alive states and the apply gate. Address edits run checkIPAdresses, which marks
 * invalid addresses and collects error text. The apply button and the mapping buttons build batch
 * pipelines for Master.BBGW, and the completion callbacks copy the accepted values back into the
 * TISF settings and reinitialise the connections.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    public partial class TWEthernet : WizardPage
    {
        /// <summary>
        /// Bindable view of the static IP mapping slot that is currently selected in a
        /// SensorSettings. Edits are held in the helper's own fields until UpdateMap copies them
        /// into Settings.StaticIPMapping[mapNb]; AdjustHelperForMapping copies them the other way.
        /// The page builds a new helper every time the chosen device changes or a mapping read
        /// completes.
        /// </summary>
        public class SelectedSensorHelper : INotifyPropertyChangedImpl
        {
            /// <summary>
            /// Zero-based index of the mapping slot. It starts at 0, and the MapNb setter only lets
            /// it take 0, 1 or 2, which keeps every StaticIPMapping[mapNb] access inside the first
            /// three slots.
            /// </summary>
            private ushort mapNb;

            public SensorSettings Settings { get; private set; }
            /// <summary>
            /// One-based slot number for the UI. The getter adds 1 and the setter subtracts 1, so
            /// slot index 0 shows as 1 and an input of 3 selects index 2.
            /// </summary>
            public ushort MapNb
            {
                get
                {
                    return (ushort)(mapNb + 1);
                }
                set
                {
                    // This runs before the range check, so the edits for the old slot are saved
                    // even when the new value is then rejected. Without it, switching slots would
                    // discard unsaved edits, because AdjustHelperForMapping overwrites the fields.
                    UpdateMap();
                    // Inputs of 0 or 4 and above are ignored, and so is the slot that is already
                    // selected. For example, when value is 2 and mapNb is 0, mapNb becomes 1 and
                    // the fields are reloaded from StaticIPMapping[1].
                    if (mapNb != (ushort)(value - 1) && value > 0 && value <= 3)
                    {
                        mapNb = (ushort)(value - 1);
                        AdjustHelperForMapping();
                    }
                }
            }
            /// <summary>
            /// Returns false when there is no Settings, or when any two different active slots
            /// among the first three share a target IP (compared as strings) or a target client ID.
            /// Inactive slots are never compared. For example, active slots 0 and 2 with equal
            /// client IDs fail even when their IPs differ.
            /// </summary>
            public bool ValidateMapping()
            {
                if (Settings == null)
                    return false;
                // Both orders of every pair are visited, so each pair is checked twice. The result
                // is the same either way.
                for (var i = 0; i <= 2; ++i)
                {
                    for (var j = 0; j <= 2; ++j)
                    {
                        if (i == j)
                            continue;
                        if (Settings.StaticIPMapping[i].MapActive == true && Settings.StaticIPMapping[j].MapActive == true)
                        {
                            if (Settings.StaticIPMapping[i].TargetIPAddress.ToString() == Settings.StaticIPMapping[j].TargetIPAddress.ToString())
                                return false;
                            if (Settings.StaticIPMapping[i].TargetClientID == Settings.StaticIPMapping[j].TargetClientID)
                                return false;
                        }
                    }
                }
                return true;
            }
            /// <summary>
            /// Loads the stored values of slot mapNb into the bindable fields. The guard on mapNb
            /// above 2 protects the indexer, and a null Settings leaves every field except
            /// MapActive unchanged.
            /// </summary>
            private void AdjustHelperForMapping()
            {
                if (mapNb > 2)
                    return;

                // MapActive is set before the null check, so a helper without Settings always
                // reports MapActive as false.
                MapActive = Settings?.StaticIPMapping[mapNb].MapActive == true;
                if (Settings == null)
                    return;

                var tempmap = Settings.StaticIPMapping[mapNb];
                // The backing field is written directly, so no TargetIPAddress change notification
                // is raised here. The other values go through their setters and do notify.
                _TargetIPAddress = tempmap.TargetIPAddress;
                TargetPort = tempmap.TargetPort;
                TargetClientID = tempmap.TargetClientID;

                // The raw stored flags are copied. Through the StreamNAct getters they still read
                // false while the matching StreamNEnabled is false. Only streams 0 to 15 and 20
                // are mirrored, so ActiveStreams must hold at least 21 entries.
                Stream0Act = tempmap.ActiveStreams[0];
                Stream1Act = tempmap.ActiveStreams[1];
                Stream2Act = tempmap.ActiveStreams[2];
                Stream3Act = tempmap.ActiveStreams[3];
                Stream4Act = tempmap.ActiveStreams[4];
                Stream5Act = tempmap.ActiveStreams[5];
                Stream6Act = tempmap.ActiveStreams[6];
                Stream7Act = tempmap.ActiveStreams[7];
                Stream8Act = tempmap.ActiveStreams[8];
                Stream9Act = tempmap.ActiveStreams[9];
                Stream10Act = tempmap.ActiveStreams[10];
                Stream11Act = tempmap.ActiveStreams[11];
                Stream12Act = tempmap.ActiveStreams[12];
                Stream13Act = tempmap.ActiveStreams[13];
                Stream14Act = tempmap.ActiveStreams[14];
                Stream15Act = tempmap.ActiveStreams[15];
                Stream20Act = tempmap.ActiveStreams[20];
            }
            /// <summary>
            /// Writes the helper's fields back into slot mapNb of Settings and does nothing when
            /// Settings is null. Every UI edit handler calls it straight away, so ValidateMapping,
            /// which reads Settings directly, sees the latest values.
            /// </summary>
            public void UpdateMap()
            {
                if (Settings == null)
                    return;

                var tempmap = Settings.StaticIPMapping[mapNb];
                tempmap.MapActive = MapActive;
                tempmap.TargetClientID = _TargetClientID;
                tempmap.TargetIPAddress = _TargetIPAddress;
                // The plain ushort cast keeps only the low 16 bits of the uint port. A value of
                // 70000 would be stored as 4464.
                tempmap.TargetPort = (ushort)_TargetPort;

                // The backing fields are used, not the StreamNAct getters. A stream that is
                // currently disabled therefore keeps its stored flag instead of being saved as
                // false.
                tempmap.ActiveStreams[0] = _Stream0Act;
                tempmap.ActiveStreams[1] = _Stream1Act;
                tempmap.ActiveStreams[2] = _Stream2Act;
                tempmap.ActiveStreams[3] = _Stream3Act;
                tempmap.ActiveStreams[4] = _Stream4Act;
                tempmap.ActiveStreams[5] = _Stream5Act;
                tempmap.ActiveStreams[6] = _Stream6Act;
                tempmap.ActiveStreams[7] = _Stream7Act;
                tempmap.ActiveStreams[8] = _Stream8Act;
                tempmap.ActiveStreams[9] = _Stream9Act;
                tempmap.ActiveStreams[10] = _Stream10Act;
                tempmap.ActiveStreams[11] = _Stream11Act;
                tempmap.ActiveStreams[12] = _Stream12Act;
                tempmap.ActiveStreams[13] = _Stream13Act;
                tempmap.ActiveStreams[14] = _Stream14Act;
                tempmap.ActiveStreams[15] = _Stream15Act;
                tempmap.ActiveStreams[20] = _Stream20Act;
            }
            /// <summary>
            /// Decides which stream checkboxes the UI enables. PSENS units get a fixed set. Every
            /// other unit type asks batchHelper.CheckParameter for each stream index using
            /// Settings.Key.
            /// </summary>
            private void EnableStreamsUnitType(UnitType type, Helper.TISFBatchHelper batchHelper)
            {
                //P-Sens
                if (type == UnitType.PSENS)
                {
                    // For PSENS, streams 11 to 15 and 20 are not assigned. On a fresh helper they
                    // keep their initial false, so their StreamNAct values read false.
                    Stream0Enabled = true;
                    Stream1Enabled = true;
                    Stream2Enabled = true;
                    Stream3Enabled = true;
                    Stream4Enabled = true;
                    Stream5Enabled = true;
                    Stream6Enabled = true;
                    Stream7Enabled = false;
                    Stream8Enabled = false;
                    Stream9Enabled = true;
                    Stream10Enabled = true;
                }
                else
                {
                    // This branch needs a non-null batchHelper and Settings. The constructor only
                    // calls this method when Settings is not null.
                    Stream0Enabled = batchHelper.CheckParameter(Settings.Key, 0);
                    Stream1Enabled = batchHelper.CheckParameter(Settings.Key, 1);
                    Stream2Enabled = batchHelper.CheckParameter(Settings.Key, 2);
                    Stream3Enabled = batchHelper.CheckParameter(Settings.Key, 3);
                    Stream4Enabled = batchHelper.CheckParameter(Settings.Key, 4);
                    Stream5Enabled = batchHelper.CheckParameter(Settings.Key, 5);
                    Stream6Enabled = batchHelper.CheckParameter(Settings.Key, 6);
                    Stream7Enabled = batchHelper.CheckParameter(Settings.Key, 7);
                    Stream8Enabled = batchHelper.CheckParameter(Settings.Key, 8);
                    Stream9Enabled = batchHelper.CheckParameter(Settings.Key, 9);
                    Stream10Enabled = batchHelper.CheckParameter(Settings.Key, 10);
                    Stream11Enabled = batchHelper.CheckParameter(Settings.Key, 11);
                    Stream12Enabled = batchHelper.CheckParameter(Settings.Key, 12);
                    Stream13Enabled = batchHelper.CheckParameter(Settings.Key, 13);
                    Stream14Enabled = batchHelper.CheckParameter(Settings.Key, 14);
                    Stream15Enabled = batchHelper.CheckParameter(Settings.Key, 15);
                    Stream20Enabled = batchHelper.CheckParameter(Settings.Key, 20);
                }
            }
            /// <summary>
            /// The order matters. Settings is assigned first because the StaticIPEnabled setter
            /// reads it. With a null sensor, StaticIPEnabled gets false, the setter sees no change
            /// and never touches Settings, and the stream enabling is skipped.
            /// </summary>
            public SelectedSensorHelper(SensorSettings s, Helper.TISFBatchHelper batchHelper)
            {
                Settings = s;
                // For a sensor with IsServer true, the setter also writes true back into
                // Settings.IsServer.
                StaticIPEnabled = s?.IsServer == true;

                // mapNb is still 0 at this point, so a new helper always shows slot 1.
                AdjustHelperForMapping();
                if (Settings != null)
                    EnableStreamsUnitType(Settings.UnitType, batchHelper);
            }

            /// <summary>
            /// Mirrors Settings.IsServer. For PSENS, PSENS_3D and FSAR units, any write forces it
            /// to true without changing Settings.IsServer, so the static IP option cannot be
            /// switched off for them.
            /// </summary>
            public bool StaticIPEnabled
            {
                get { return _StaticIPEnabled; }
                set
                {

                    if (Settings != null && (Settings.UnitType == UnitType.PSENS || Settings.UnitType == UnitType.PSENS_3D || Settings.UnitType == UnitType.FSAR))
                    {
                        _StaticIPEnabled = true;
                        // The notification is raised even when the requested value was false. This
                        // lets a bound checkbox that the user unticked show true again.
                        NotifyPropertyChanged("StaticIPEnabled");
                        return;
                    }

                    if (_StaticIPEnabled != value)
                    {
                        _StaticIPEnabled = value;
                        // The change reaches the shared sensor settings at once, not only when the
                        // mapping is sent.
                        Settings.IsServer = value;
                        NotifyPropertyChanged("StaticIPEnabled");
                    }
                }
            }
            private bool _StaticIPEnabled;

            public bool MapActive
            {
                get { return _MapActive; }
                set
                {
                    if (_MapActive != value)
                    {
                        _MapActive = value;
                        NotifyPropertyChanged("MapActive");
                    }
                }
            }
            private bool _MapActive;

            /// <summary>
            /// IPAddress does not overload !=, so this compares references. Assigning a new
            /// instance with the same address still raises a change notification.
            /// </summary>
            public IPAddress TargetIPAddress
            {
                get { return _TargetIPAddress; }
                set
                {
                    if (_TargetIPAddress != value)
                    {
                        _TargetIPAddress = value;
                        NotifyPropertyChanged("TargetIPAddress");
                    }
                }
            }
            private IPAddress _TargetIPAddress;

            public uint TargetPort
            {
                get { return _TargetPort; }
                set
                {
                    if (_TargetPort != value)
                    {
                        _TargetPort = value;
                        NotifyPropertyChanged("TargetPort");
                    }
                }
            }
            private uint _TargetPort;

            public uint TargetClientID
            {
                get { return _TargetClientID; }
                set
                {
                    if (_TargetClientID != value)
                    {
                        _TargetClientID = value;
                        NotifyPropertyChanged("TargetClientID");
                    }
                }
            }
            private uint _TargetClientID;

            /// <summary>
            /// Reads as true only while the stream is both enabled and stored as active. The setter
            /// stores the raw flag whatever the enabled state is. All StreamNAct and StreamNEnabled
            /// pairs below follow this pattern.
            /// </summary>
            public bool Stream0Act
            {
                get { return Stream0Enabled && _Stream0Act; }
                set
                {
                    if (_Stream0Act != value)
                    {
                        _Stream0Act = value;
                        NotifyPropertyChanged("Stream0Act");
                    }
                }
            }
            private bool _Stream0Act;
            public bool Stream0Enabled
            {
                get { return _Stream0Enabled; }
                set
                {
                    if (_Stream0Enabled != value)
                    {
                        _Stream0Enabled = value;
                        NotifyPropertyChanged("Stream0Enabled");
                    }
                }
            }
            private bool _Stream0Enabled;

            public bool Stream1Act
            {
                get { return Stream1Enabled && _Stream1Act; }
                set
                {
                    if (_Stream1Act != value)
                    {
                        _Stream1Act = value;
                        NotifyPropertyChanged("Stream1Act");
                    }
                }
            }
            private bool _Stream1Act;
            public bool Stream1Enabled
            {
                get { return _Stream1Enabled; }
                set
                {
                    if (_Stream1Enabled != value)
                    {
                        _Stream1Enabled = value;
                        NotifyPropertyChanged("Stream1Enabled");
                    }
                }
            }
            private bool _Stream1Enabled;

            public bool Stream2Act
            {
                get { return Stream2Enabled && _Stream2Act; }
                set
                {
                    if (_Stream2Act != value)
                    {
                        _Stream2Act = value;
                        NotifyPropertyChanged("Stream2Act");
                    }
                }
            }
            private bool _Stream2Act;
            public bool Stream2Enabled
            {
                get { return _Stream2Enabled; }
                set
                {
                    if (_Stream2Enabled != value)
                    {
                        _Stream2Enabled = value;
                        NotifyPropertyChanged("Stream2Enabled");
                    }
                }
            }
            private bool _Stream2Enabled;

            public bool Stream3Act
            {
                get { return Stream3Enabled && _Stream3Act; }
                set
                {
                    if (_Stream3Act != value)
                    {
                        _Stream3Act = value;
                        NotifyPropertyChanged("Stream3Act");
                    }
                }
            }
            private bool _Stream3Act;
            public bool Stream3Enabled
            {
                get { return _Stream3Enabled; }
                set
                {
                    if (_Stream3Enabled != value)
                    {
                        _Stream3Enabled = value;
                        NotifyPropertyChanged("Stream3Enabled");
                    }
                }
            }
            private bool _Stream3Enabled;

            public bool Stream4Act
            {
                get { return Stream4Enabled && _Stream4Act; }
                set
                {
                    if (_Stream4Act != value)
                    {
                        _Stream4Act = value;
                        NotifyPropertyChanged("Stream4Act");
                    }
                }
            }
            private bool _Stream4Act;
            public bool Stream4Enabled
            {
                get { return _Stream4Enabled; }
                set
                {
                    if (_Stream4Enabled != value)
                    {
                        _Stream4Enabled = value;
                        NotifyPropertyChanged("Stream4Enabled");
                    }
                }
            }
            private bool _Stream4Enabled;

            public bool Stream5Act
            {
                get { return Stream5Enabled && _Stream5Act; }
                set
                {
                    if (_Stream5Act != value)
                    {
                        _Stream5Act = value;
                        NotifyPropertyChanged("Stream5Act");
                    }
                }
            }
            private bool _Stream5Act;
            public bool Stream5Enabled
            {
                get { return _Stream5Enabled; }
                set
                {
                    if (_Stream5Enabled != value)
                    {
                        _Stream5Enabled = value;
                        NotifyPropertyChanged("Stream5Enabled");
                    }
                }
            }
            private bool _Stream5Enabled;

            public bool Stream6Act
            {
                get { return Stream6Enabled && _Stream6Act; }
                set
                {
                    if (_Stream6Act != value)
                    {
                        _Stream6Act = value;
                        NotifyPropertyChanged("Stream6Act");
                    }
                }
            }
            private bool _Stream6Act;
            public bool Stream6Enabled
            {
                get { return _Stream6Enabled; }
                set
                {
                    if (_Stream6Enabled != value)
                    {
                        _Stream6Enabled = value;
                        NotifyPropertyChanged("Stream6Enabled");
                    }
                }
            }
            private bool _Stream6Enabled;

            public bool Stream7Act
            {
                get { return Stream7Enabled && _Stream7Act; }
                set
                {
                    if (_Stream7Act != value)
                    {
                        _Stream7Act = value;
                        NotifyPropertyChanged("Stream7Act");
                    }
                }
            }
            private bool _Stream7Act;
            public bool Stream7Enabled
            {
                get { return _Stream7Enabled; }
                set
                {
                    if (_Stream7Enabled != value)
                    {
                        _Stream7Enabled = value;
                        NotifyPropertyChanged("Stream7Enabled");
                    }
                }
            }
            private bool _Stream7Enabled;

            public bool Stream8Act
            {
                get { return Stream8Enabled && _Stream8Act; }
                set
                {
                    if (_Stream8Act != value)
                    {
                        _Stream8Act = value;
                        NotifyPropertyChanged("Stream8Act");
                    }
                }
            }
            private bool _Stream8Act;
            public bool Stream8Enabled
            {
                get { return _Stream8Enabled; }
                set
                {
                    if (_Stream8Enabled != value)
                    {
                        _Stream8Enabled = value;
                        NotifyPropertyChanged("Stream8Enabled");
                    }
                }
            }
            private bool _Stream8Enabled;

            public bool Stream9Act
            {
                get { return Stream9Enabled && _Stream9Act; }
                set
                {
                    if (_Stream9Act != value)
                    {
                        _Stream9Act = value;
                        NotifyPropertyChanged("Stream9Act");
                    }
                }
            }
            private bool _Stream9Act;
            public bool Stream9Enabled
            {
                get { return _Stream9Enabled; }
                set
                {
                    if (_Stream9Enabled != value)
                    {
                        _Stream9Enabled = value;
                        NotifyPropertyChanged("Stream9Enabled");
                    }
                }
            }
            private bool _Stream9Enabled;

            public bool Stream10Act
            {
                get { return Stream10Enabled && _Stream10Act; }
                set
                {
                    if (_Stream10Act != value)
                    {
                        _Stream10Act = value;
                        NotifyPropertyChanged("Stream10Act");
                    }
                }
            }
            private bool _Stream10Act;
            public bool Stream10Enabled
            {
                get { return _Stream10Enabled; }
                set
                {
                    if (_Stream10Enabled != value)
                    {
                        _Stream10Enabled = value;
                        NotifyPropertyChanged("Stream10Enabled");
                    }
                }
            }
            private bool _Stream10Enabled;

            public bool Stream11Act
            {
                get { return Stream11Enabled && _Stream11Act; }
                set
                {
                    if (_Stream11Act != value)
                    {
                        _Stream11Act = value;
                        NotifyPropertyChanged("Stream11Act");
                    }
                }
            }
            private bool _Stream11Act;
            public bool Stream11Enabled
            {
                get { return _Stream11Enabled; }
                set
                {
                    if (_Stream11Enabled != value)
                    {
                        _Stream11Enabled = value;
                        NotifyPropertyChanged("Stream11Enabled");
                    }
                }
            }
            private bool _Stream11Enabled;

            public bool Stream12Act
            {
                get { return Stream12Enabled && _Stream12Act; }
                set
                {
                    if (_Stream12Act != value)
                    {
                        _Stream12Act = value;
                        NotifyPropertyChanged("Stream12Act");
                    }
                }
            }
            private bool _Stream12Act;
            public bool Stream12Enabled
            {
                get { return _Stream12Enabled; }
                set
                {
                    if (_Stream12Enabled != value)
                    {
                        _Stream12Enabled = value;
                        NotifyPropertyChanged("Stream12Enabled");
                    }
                }
            }
            private bool _Stream12Enabled;

            public bool Stream13Act
            {
                get { return Stream13Enabled && _Stream13Act; }
                set
                {
                    if (_Stream13Act != value)
                    {
                        _Stream13Act = value;
                        NotifyPropertyChanged("Stream13Act");
                    }
                }
            }
            private bool _Stream13Act;
            public bool Stream13Enabled
            {
                get { return _Stream13Enabled; }
                set
                {
                    if (_Stream13Enabled != value)
                    {
                        _Stream13Enabled = value;
                        NotifyPropertyChanged("Stream13Enabled");
                    }
                }
            }
            private bool _Stream13Enabled;

            public bool Stream14Act
            {
                get { return Stream14Enabled && _Stream14Act; }
                set
                {
                    if (_Stream14Act != value)
                    {
                        _Stream14Act = value;
                        NotifyPropertyChanged("Stream14Act");
                    }
                }
            }
            private bool _Stream14Act;
            public bool Stream14Enabled
            {
                get { return _Stream14Enabled; }
                set
                {
                    if (_Stream14Enabled != value)
                    {
                        _Stream14Enabled = value;
                        NotifyPropertyChanged("Stream14Enabled");
                    }
                }
            }
            private bool _Stream14Enabled;

            public bool Stream15Act
            {
                get { return Stream15Enabled && _Stream15Act; }
                set
                {
                    if (_Stream15Act != value)
                    {
                        _Stream15Act = value;
                        NotifyPropertyChanged("Stream15Act");
                    }
                }
            }
            private bool _Stream15Act;
            public bool Stream15Enabled
            {
                get { return _Stream15Enabled; }
                set
                {
                    if (_Stream15Enabled != value)
                    {
                        _Stream15Enabled = value;
                        NotifyPropertyChanged("Stream15Enabled");
                    }
                }
            }
            private bool _Stream15Enabled;

            public bool Stream20Act
            {
                get { return Stream20Enabled && _Stream20Act; }
                set
                {
                    if (_Stream20Act != value)
                    {
                        _Stream20Act = value;
                        NotifyPropertyChanged("Stream20Act");
                    }
                }
            }
            private bool _Stream20Act;
            public bool Stream20Enabled
            {
                get { return __Stream20Enabled; }
                set
                {
                    if (__Stream20Enabled != value)
                    {
                        __Stream20Enabled = value;
                        NotifyPropertyChanged("Stream20Enabled");
                    }
                }
            }
            private bool __Stream20Enabled;
        }

        /// <summary>
        /// Bound by the target, global and multicast editors. init replaces it with a new instance
        /// each time the page is entered, and the apply pipeline receives the same instance.
        /// </summary>
        public static readonly DependencyProperty GlobalEthernetSettingsProperty = DependencyProperty.Register("GlobalEthernetSettings", typeof(GlobalEthernetSettings), typeof(TWEthernet), new PropertyMetadata(null));
        /// <summary>
        /// The owning configurator. Its settings, batch runner, proxies and communication helper
        /// are used throughout the page.
        /// </summary>
        protected View_TMEMConfigurator Master;

        /// <summary>
        /// Shortcut to the shared TISF settings. It is null when Master or its settings are
        /// missing, and most methods use it without a null check.
        /// </summary>
        protected TISFSettings tisf
        {
            get
            {
                return Master?.settings?.TISF;
            }
        }

        protected Helper.TISFBatchHelper batchHelper
        {
            get
            {
                return Master?.tisfBatchHelper;
            }
        }
        public GlobalEthernetSettings GlobalEthernetSettings
        {
            get
            {
                return (GlobalEthernetSettings)GetValue(GlobalEthernetSettingsProperty);
            }
            set
            {
                SetValue(GlobalEthernetSettingsProperty, value);
            }
        }

        /// <summary>
        /// Set by the timer tick and read by the UI to gate the apply action.
        /// </summary>
        public static readonly DependencyProperty AreAllSelectedDevicesAliveProperty = DependencyProperty.Register(nameof(AreAllSelectedDevicesAlive), typeof(bool), typeof(TWEthernet), new PropertyMetadata(false));
        public bool AreAllSelectedDevicesAlive
        {
            get
            {
                return (bool)GetValue(AreAllSelectedDevicesAliveProperty);
            }
            set
            {
                SetValue(AreAllSelectedDevicesAliveProperty, value);
            }
        }

        /// <summary>
        /// Set by checkIPAdresses through the dispatcher. The SDLC checks of ComHubs add error text
        /// but do not affect this flag.
        /// </summary>
        public static readonly DependencyProperty HaveAllSelectedDevicesValidIPsProperty = DependencyProperty.Register(nameof(HaveAllSelectedDevicesValidIPs), typeof(bool), typeof(TWEthernet), new PropertyMetadata(false));
        public bool HaveAllSelectedDevicesValidIPs
        {
            get
            {
                return (bool)this.GetValue(HaveAllSelectedDevicesValidIPsProperty);
            }
            set
            {
                this.SetValue(HaveAllSelectedDevicesValidIPsProperty, value);
            }
        }

        /// <summary>
        /// The three device lists and the single-entry static mapping list are bound as ItemsSource
        /// in the constructor. init clears and refills them rather than replacing them, so the
        /// bindings stay valid.
        /// </summary>
        private ObservableList<SensorEthernetWrapper> sensorWrappers = new ObservableList<SensorEthernetWrapper>();
        private ObservableList<ComHubEthernetWrapper> comHubWrappers = new ObservableList<ComHubEthernetWrapper>();
        private ObservableList<CameraEthernetWrapper> cameraWrappers = new ObservableList<CameraEthernetWrapper>();
        private ObservableList<SelectedSensorHelper> staticIPWrappers = new ObservableList<SelectedSensorHelper>();
        /// <summary>
        /// The helper for the sensor currently chosen in cbDevice. It is the only item in
        /// staticIPWrappers and the target of every static mapping handler.
        /// </summary>
        private SelectedSensorHelper selectedSensorStatic;
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Only wires up the lists and the timer. No device data is read until OnPageEnter calls
        /// init.
        /// </summary>
        public TWEthernet(View_TMEMConfigurator master)
        {
            Master = master;
            InitializeComponent();

            Title = Properties.Resources.str_TWEthernet_Title;
            Subtitle = Properties.Resources.str_TWEthernet_Subtitle;
            KeyText = Properties.Resources.str_TWEthernet_Key;

            icSettingsSensors.ItemsSource = sensorWrappers;
            icSettingsComHubs.ItemsSource = comHubWrappers;
            icSettingsCameras.ItemsSource = cameraWrappers;
            icStaticIPMapping.ItemsSource = staticIPWrappers;

            // Sets the period of OnDispatcherTimerTick, which refreshes liveness once per second
            // while the page is shown.
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(1000);
            dispatcherTimer.Tick += OnDispatcherTimerTick;
        }

        #region WizardPageEvents
        /// <summary>
        /// Called before the page is entered. Initializes the hardware proxies of the active sensors.
        /// </summary>
        /// <returns></returns>
        public override bool OnPageEntering()
        {
            // Only sensors flagged IsActive get proxies. For example, with sensors A (active) and
            // B (inactive), only A's key is passed.
            Master.InitHWProxies(
                this.tisf.Sensors.Keys.Where(key => this.tisf.Sensors[key].IsActive).ToArray()
            );

            return base.OnPageEntering();
        }
        /// <summary>
        /// Called when the page is entered. Initializes the page and starts the alive check.
        /// </summary>
        public override void OnPageEnter()
        {
            // init runs before the timer starts, so the first tick already sees the rebuilt
            // wrapper lists.
            init();
            dispatcherTimer.Start();

            txtInfo.Text = string.Empty;

            base.OnPageEnter();
        }

        /// <summary>
        /// Called before leaving the page. Stops the alive check.
        /// </summary>
        public override void OnPageLeave()
        {
            // Stopping the timer here ends the alive polling. Otherwise it would keep forcing
            // alive checks after the page has been left.
            dispatcherTimer.Stop();
            base.OnPageLeave();
        }
        #endregion WizardPageEvents

        #region init
        /// <summary>
        /// Reads the ethernet settings of all devices from the TISF.
        /// </summary>
        private void init()
        {
            // A new settings object is built on every entry, so edits that were never applied are
            // dropped when the page is re-entered.
            GlobalEthernetSettings = new GlobalEthernetSettings(tisf.Topology.MoxaConnectionSettings, tisf.Topology.UDPConnectionSettings, tisf.TMIBServer);
            desTarget.DataContext = GlobalEthernetSettings;
            desGlobal.DataContext = GlobalEthernetSettings;
            desMCast.DataContext = GlobalEthernetSettings;

            // The target editor only gets a caption while the multicast editor is visible.
            // Otherwise the caption is empty.
            desTarget.DeviceName = desMCast.Visibility == Visibility.Visible ? Properties.Resources.lbl_TargetHostAddress : string.Empty;

            // The device states are reset before the wrappers below copy their Status objects from
            // the proxy.
            Master.SensorStatusProxy.reinitDeviceStates();

            sensorWrappers.Clear();
            comHubWrappers.Clear();
            cameraWrappers.Clear();
            staticIPWrappers.Clear();
            // Queues the ComHub settings query as a background batch. The loops below read tisf
            // straight away and do not wait for it to finish.
            Load(tisf.RealTMIBs.ToArray());

            //Prepare the hardware of all active sensors in a separate thread
            new System.Threading.Thread(() =>
            {
                // The lock makes this thread wait for any other hardware preparation that holds
                // InitHWParThreadGate. Exceptions are swallowed, so a failed preparation leaves no
                // trace on this page.
                lock (Master.InitHWParThreadGate)
                {
                    try
                    {
                        Master.EnsureAllHWBGW(Master, new BGWDelegateArguments(tisf.ActiveSensors));
                    }
                    catch { }
                }
            }).Start();

            // Connection settings of the devices found on the network. Sensors are matched against
            // them by serial number. A null result leaves every current address equal to the
            // configured one.
            var settings = CommunicationHelper.getConnectionSettingsOfAvailableDevices();

            //Prepare sensor entries
            foreach (var sens in tisf.Sensors.Values)
            {
                // Sensors that have no device mapping in the topology get no Ethernet row.
                if (tisf.Topology.SensorToDeviceMapping.ContainsKey(sens.Key) == false)
                    continue;
                //Fall back to the default ethernet device type of the unit type
                var devType = tisf.Topology.getSensorDevType(sens.Key);
                if (CommunicationHelper.IsEthernetDeviceType(devType) == false)
                    devType = CommunicationHelper.GetDefEthernetDeviceType(sens.UnitType);

                if (CommunicationHelper.IsEthernetDeviceType(devType))
                {
                    MoxaClientConnectionSettings confSensorDevice = null;
                    if (settings != null)
                    {
                        foreach (var item in settings)
                        {
                            // The first entry with a matching serial is taken. It is only used
                            // when its Mode is not Undefined, otherwise the sensor is treated as
                            // not detected.
                            if (item.DetectedSerial == sens.SerialNumberAsUInt32)
                            {
                                confSensorDevice = item.Mode != MoxaOnCellConnectionSettings.Modes.Undefined ? item : null;
                                break;
                            }
                        }
                    }

                    // If the device type cannot run the sensor in its stored client or server
                    // role, the role is switched. This changes the shared sensor settings, not
                    // just the wrapper.
                    if (!CommunicationHelper.Supports(sens.UnitType, devType, sens.IsServer))
                        sens.IsServer = !sens.IsServer;

                    var ipedit = new SensorEthernetWrapper();
                    ipedit.Key = sens.Key;
                    ipedit.UnitType = sens.UnitType;
                    ipedit.DeviceName = sens.HMIName;
                    ipedit.NetworkAddressNew = sens.NetworkAddress;
                    // Current shows the address found on the network when there is one. Otherwise
                    // it shows the configured address, so Current and New start out equal.
                    ipedit.NetworkAddressCurrent = confSensorDevice != null ? confSensorDevice.NetworkAddress : ipedit.NetworkAddressNew;
                    ipedit.PortCurrent = ipedit.PortNew = sens.Port;
                    ipedit.TargetNew = ipedit.TargetCurrent = sens.TargetDeviceID;
                    ipedit.TargetPortCurrent = ipedit.TargetPortNew = sens.TargetPort;
                    ipedit.TargetIPNew = ipedit.TargetIPCurrent = sens.TargetIPAddress;
                    ipedit.Status = Master.SensorStatusProxy.getSensorStatus(sens.Key);
                    ipedit.IsServer = sens.IsServer;
                    ipedit.DeviceTypeTag = CommunicationHelper.getTag(devType);

                    // ChangeNetworkSettings is set after the wrapper is added. A row is only
                    // marked for change while its device is alive and the sensor is active.
                    sensorWrappers.Add(ipedit);

                    ipedit.ChangeNetworkSettings = (
                        ipedit.Status.IsAlive == true
                        && sens.IsActive == true
                        && CommunicationHelper.IsEthernetDeviceType(devType) == true);
                }
            }

            //Prepare tmib entries
            foreach (var tmib in tisf.RealTMIBs)
            {
                var devType = tisf.Topology.getTMIBDevType(tmib);
                if (CommunicationHelper.IsEthernetDeviceType(devType) == false)
                    devType = CommunicationHelper.GetDefEthernetDeviceType(tmib.UnitType);

                if (CommunicationHelper.IsEthernetDeviceType(devType))
                {
                    ComHubEthernetWrapper ewFor = new ComHubEthernetWrapper();
                    if (settings != null)
                    {
                        foreach (var item in settings)
                        {
                            if (item.DetectedSerial == tmib.SerialNumberAsUint)
                            {
                                break;
                            }
                        }
                    }
                    // The line at the end of this block overwrites this value, so in the end only
                    // an alive, active ComHub is marked for change.
                    ewFor.ChangeNetworkSettings = true;

                    ewFor.Key = tmib.Key;
                    ewFor.UnitType = tmib.UnitType;
                    ewFor.DeviceName = tmib.HMIName;
                    ewFor.NetworkAddressNew = ewFor.NetworkAddressCurrent = tmib.NetworkAddress;
                    ewFor.NetworkAddressSDLCNew = ewFor.NetworkAddressSDLCCurrent = tmib.SDLCNetworkSDLCIP;
                    ewFor.NetworkAddressForSDLCNew = ewFor.NetworkAddressForSDLCCurrent = tmib.SDLCNetworkComHubIP;
                    ewFor.SubnetSDLCNew = ewFor.SubnetSDLCCurrent = tmib.SubnetMaskSDLC;
                    ewFor.GatewaySDLCNew = ewFor.GatewaySDLCCurrent = tmib.GatewaySDLC;
                    ewFor.PortNew = ewFor.PortCurrent = tmib.Port16;
                    ewFor.Status = Master.SensorStatusProxy.getTMIBStatus(tmib.Key);
                    // ComHub rows are always shown in server mode, and applyNewSettingsToTMIB
                    // copies that value back to the settings.
                    ewFor.IsServer = true;
                    ewFor.DeviceTypeTag = CommunicationHelper.getTag(devType);
                    ewFor.ChangeNetworkSettings = ewFor.Status.IsAlive == true && tmib.IsActive == true;
                    comHubWrappers.Add(ewFor);
                }
            }

            foreach (var cam in tisf.Cameras.Values)
            {
                // Inactive cameras and cameras with serial 0 get no row.
                if (!cam.IsActive || cam.SerialNumberAsUInt32 == 0)
                    continue;

                var cew = new CameraEthernetWrapper(cam);
                // The firmware version is requested before the wrapper works out which sensors the
                // camera is attached to.
                batchHelper.getCameraFirmwareVersion(cam);
                cew.UpdateAttachmentInfo(tisf.Sensors.Values);
                cameraWrappers.Add(cew);
            }

            // Prepare static mapping UI

            cbDevice.SelectionChanged -= cbDevice_SelectionChanged;

            // The SelectionChanged handler is detached above, so refilling and re-selecting here
            // does not build helpers twice. The list is ordered by sensor key.
            cbDevice.ItemsSource = Master.settings.TISF.Sensors.Values.OrderBy((SensorSettings a) => { return a.Key; });
            // Setting -1 and then 0 forces a real change of selection, so index 0 is selected
            // again even if it was selected before.
            cbDevice.SelectedIndex = -1;
            cbDevice.SelectedIndex = 0;
            cbDevice.Items.Refresh();

            icStaticIPMapping.ItemsSource = staticIPWrappers;
            // Built directly for the first sensor, because the handler is detached. It may get a
            // null sensor when there are no sensors, and the helper copes with that.
            selectedSensorStatic = new SelectedSensorHelper(cbDevice.SelectedItem as SensorSettings, batchHelper);
            UpdateEthernetSettingsUI();
            staticIPWrappers.Add(selectedSensorStatic);

            // Reading and sending a mapping is only offered when the chosen sensor's bus channel
            // is active in the ConnectionManager.
            if (cbDevice.SelectedItem == null ||
                !ConnectionManager.Instance.IsChannelActiv(tisf.Bus(cbDevice.SelectedItem as SensorSettings)))
                DisableStaticUDPUI();
            else
                EnableStaticUDPUI();

            cbDevice.SelectionChanged += cbDevice_SelectionChanged;

        }
        #endregion init

        #region interface
        /// <summary>
        /// Queries the given ComHubs in a background batch. The four steps run in order and
        /// LoadTMIBSettingsGetBGW runs last. There are five start percentages, one for each of
        /// these five steps.
        /// </summary>
        private void Load(TMIBSettings[] tmibs)
        {
            BGWArguments bgwargs = new BGWArguments(new BGWDelegate[] {
                    
                    TISFBatchHelper.LoadComHubIDFillBGW,
                    TISFBatchHelper.LoadComHubIDGetBGW,
                    TISFBatchHelper.LoadTMIBSettingsPreFIllBGW,
                    TISFBatchHelper.LoadTMIBSettingsFillBGW},
                new BGWDelegateArguments(tmibs));

            bgwargs.OnFinalBatch = TISFBatchHelper.LoadTMIBSettingsGetBGW;
            bgwargs.FunctionsInfo = new string[] {Properties.Resources.str_QueryTMIB};
            bgwargs.FunctionsStartPercentage = new int[] { 5, 20, 40, 60, 80};
            bgwargs.Owner = Root as Window;
            bgwargs.DlgPosition = getPlaceholder();
            Master.BBGW.Run(bgwargs);
        }

        /// <summary>
        /// Sends the edited addresses in one ordered pipeline: camera IPs first, then configuration
        /// mode, then wait, then send, save, wait for the ComHub reboot and return to operational
        /// mode. ResetEthernetDevicesBGW runs as the final batch. The order matters because the
        /// parameters are sent only after the devices have been put into configuration mode.
        /// </summary>
        private void sendParamtersToDevices(EthernetWrapper[] wrappers)
        {
            // The wrappers and the shared GlobalEthernetSettings travel together. The same
            // arguments object later comes back as Context in OWCSendParamtersBGW.
            var concreteArgs = new TISFBatchHelper.EthernetBGWDelegateArguments(wrappers, GlobalEthernetSettings);

            var bgwargs = new BGWArguments(new BGWDelegate[] {
                batchHelper.sendIPToCameras,
                batchHelper.SetConfigurationModeBGW,
                batchHelper.WaitModeBGW,
                batchHelper.SendEthernetParametersBGW,
                batchHelper.SaveEthernetParametersBGW,
                batchHelper.WaitComHubRebootBGW,
                batchHelper.SetOperationalModeBGW
                },
                concreteArgs);

            bgwargs.OnWorkCompleted = OWCSendParamtersBGW;
            bgwargs.OnFinalBatch = batchHelper.ResetEthernetDevicesBGW;
            bgwargs.Owner = Root as Window;
            bgwargs.DlgPosition = this.getPlaceholder();
            // Eight progress titles and eight start percentages, one for each of the seven steps
            // plus the final reset batch.
            bgwargs.FunctionsInfo = new string[] {
                Properties.Resources.str_TWEthernet_FuncTitle_SendCameraEthernetSettings,
                Properties.Resources.str_IWMAssCompleteInstallation_PreparingSending,
                Properties.Resources.str_IWMAssCompleteInstallation_PreparingSending,
                Properties.Resources.str_TWEthernet_FuncTitle_SendParameters,
                Properties.Resources.str_TWEthernet_FuncTitle_SaveParameters,
                Properties.Resources.str_TWEthernet_FuncTitle_WaitComHubReboot,
                Properties.Resources.str_TWEthernet_FuncTitle_SaveParameters,
                Properties.Resources.str_TWEthernet_FuncTitle_ResetDevices
            };
            bgwargs.FinalBatchInfo = Properties.Resources.str_TWEthernet_FuncTitle_ResetDevices;
            bgwargs.FunctionsStartPercentage = new int[] { 3, 5, 7, 9, 12, 15, 60, 95 };
            // The back-reference is set before Run, so batch steps can reach the pipeline's own
            // arguments.
            concreteArgs.bgwArguments = bgwargs;
            Master.BBGW.Run(bgwargs);
        }

        /// <summary>
        /// A one-step batch that only returns the devices in Context to operational mode. It is
        /// used after a failed send.
        /// </summary>
        private void EnsureOperationalMode(BGWDelegateArguments Context)
        {
            var bgwargs = new BGWArguments(new BGWDelegate[] { batchHelper.SetOperationalModeBGW }, Context);
            bgwargs.Owner = Root as Window;
            bgwargs.DlgPosition = getPlaceholder();
            bgwargs.FunctionsInfo = new string[] { Properties.Resources.str_TWEthernet_FuncTitle_ResetDevices };
            bgwargs.FinalBatchInfo = Properties.Resources.str_TWEthernet_FuncTitle_ResetDevices;
            bgwargs.FunctionsStartPercentage = new int[] { 5, 25 };
            Master.BBGW.Run(bgwargs);
        }

        /// <summary>
        /// Completion of the send pipeline. An empty Result means success: each wrapper's new
        /// values are copied into the TISF settings and the connections are reinitialised. Any
        /// other Result logs failures and queues the return to operational mode. A null Context
        /// only updates the info text.
        /// </summary>
        private void OWCSendParamtersBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, Properties.Resources.str_TWEthernet_FuncTitle_SendParameters, Result);

            if (Context == null)
                return;

            // The batch devices are the wrappers collected in ButtonApplyAll_Click, so every
            // element is expected to be an EthernetWrapper.
            IEnumerable<EthernetWrapper> additionalArgs = (IEnumerable<EthernetWrapper>)Context.BatchDevices.Cast<EthernetWrapper>();
            var cam2Update = new List<CameraSettings>();
            if (string.IsNullOrEmpty(Result))
            {
                foreach (var ew in additionalArgs)
                {
                    writeLogSuccess(ew.DeviceName);

                    if (ew is SensorEthernetWrapper)
                    {
                        applyNewSettingsToSensor(ew as SensorEthernetWrapper);
                    }
                    else if (ew is ComHubEthernetWrapper)
                    {
                        applyNewSettingsToTMIB(ew as ComHubEthernetWrapper);
                    }
                    else if (ew is CameraEthernetWrapper)
                    {
                        var camEw = (CameraEthernetWrapper)ew;

                        // A camera is passed to the camera manager only when its settings already
                        // hold the new address (compared by Addr). Cameras whose settings still
                        // hold the old address are skipped.
                        if (camEw.Settings.NetworkAddress.Addr == camEw.NetworkAddressNew.Addr)
                            cam2Update.Add(camEw.Settings);
                    }
                }
                if (cam2Update.Count > 0)
                    this.applyNewSettingsToCameraManager(cam2Update);

                // The global subnet and gateway are committed only after the per-device settings.
                // The three reinit calls then rebuild every Ethernet connection type with the
                // committed addresses.
                applyNewGlobalSettings();
                Master.communicationHelper.reinitDevice(Helper.CommunicationHelper.DeviceType.ETHERNET);
                Master.communicationHelper.reinitDevice(Helper.CommunicationHelper.DeviceType.UDP_ETHERNET);
                Master.communicationHelper.reinitDevice(Helper.CommunicationHelper.DeviceType.REST);

            }
            else
            {
                // BeginInvoke queues this work on the dispatcher thread instead of running it
                // here. The 5000 ms wait comes before operational mode is requested again for the
                // same devices.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    System.Threading.Thread.Sleep(5000);
                    EnsureOperationalMode(Context);
                }));

                // On failure nothing is copied into the TISF settings. Every wrapper keeps its
                // Current values and is logged as failed.
                LogFileManager.Log(Properties.Resources.str_TWEthernet_DEvicesAreResetToOldSettings);
                foreach (var ew in additionalArgs)
                {
                    writeLogFail(ew.DeviceName);
                }
            }
        }

        private void writeLogSuccess(string deviceName) => LogFileManager.Log(string.Format(Properties.Resources.str_TWEthernet_SendEthernetSettingSuccessful, deviceName));
        private void writeLogFail(string deviceName) => LogFileManager.Log(string.Format(Properties.Resources.str_TWEthernet_SendEthernetSettingsFailed, deviceName));

        /// <summary>
        /// Progress dialog area near the bottom of the page. Math.Max keeps the top and width from
        /// going negative; for example, with an ActualHeight of 20, the top is 0 and not -13.
        /// </summary>
        private Rect getPlaceholder() => new Rect(new Point(183, Math.Max(0, ActualHeight - 33)), new Size(Math.Max(0, ActualWidth - 8), 83));

        /// <summary>
        /// Commits one sensor row. Unknown keys are ignored. Afterwards Current equals New in the
        /// wrapper, so the row no longer differs from the stored settings.
        /// </summary>
        private void applyNewSettingsToSensor(SensorEthernetWrapper wrapper)
        {
            if (!tisf.Sensors.ContainsKey(wrapper.Key))
                return;

            var s = tisf.Sensors[wrapper.Key];
            s.NetworkAddress = wrapper.NetworkAddressNew;

            wrapper.PortCurrent = wrapper.PortNew;
            wrapper.TargetPortCurrent = wrapper.TargetPortNew;
            wrapper.TargetIPCurrent = wrapper.TargetIPNew;

            // Convert.ToUInt16 checks the range and throws instead of truncating, unlike the cast
            // in UpdateMap. A port outside 0 to 65535 stops the commit partway, after
            // NetworkAddress has already been stored.
            s.Port = Convert.ToUInt16(wrapper.PortNew);
            s.TargetDeviceID = wrapper.TargetCurrent = wrapper.TargetNew;
            s.TargetPort = Convert.ToUInt16(wrapper.TargetPortNew);
            s.TargetIPAddress = wrapper.TargetIPNew;
            s.IsServer = wrapper.IsServer;

            // The current address is updated last, after all other fields have been written to the
            // sensor settings.
            wrapper.NetworkAddressCurrent = wrapper.NetworkAddressNew;
        }

        /// <summary>
        /// Commits one ComHub row. Each chained assignment sets both the wrapper's Current value
        /// and the matching TISF field to the New value. Unknown keys are ignored.
        /// </summary>
        private void applyNewSettingsToTMIB(ComHubEthernetWrapper wrapper)
        {
            if (!tisf.TMIBs.ContainsKey(wrapper.Key))
                return;

            var t = tisf.TMIBs[wrapper.Key];
            t.IsServer = wrapper.IsServer;

            t.NetworkAddress = wrapper.NetworkAddressCurrent = wrapper.NetworkAddressNew;
            t.SDLCNetworkSDLCIP = wrapper.NetworkAddressSDLCCurrent = wrapper.NetworkAddressSDLCNew;
            t.SDLCNetworkComHubIP = wrapper.NetworkAddressForSDLCCurrent = wrapper.NetworkAddressForSDLCNew;

            t.SubnetMaskSDLC = wrapper.SubnetSDLCCurrent = wrapper.SubnetSDLCNew;
            t.GatewaySDLC = wrapper.GatewaySDLCCurrent = wrapper.GatewaySDLCNew;
        }

        /// <summary>
        /// Only the subnet and gateway go into TMIBServer and become Current. The target address is
        /// not handled here.
        /// </summary>
        private void applyNewGlobalSettings()
        {
            tisf.TMIBServer.SubnetMask = GlobalEthernetSettings.SubnetNew;
            tisf.TMIBServer.Gateway = GlobalEthernetSettings.GatewayNew;

            GlobalEthernetSettings.SubnetCurrent = GlobalEthernetSettings.SubnetNew;
            GlobalEthernetSettings.GatewayCurrent = GlobalEthernetSettings.GatewayNew;
        }

        /// <summary>
        /// Queues the camera manager update on the dispatcher. It runs after OWCSendParamtersBGW
        /// has finished its own work.
        /// </summary>
        private void applyNewSettingsToCameraManager(List<CameraSettings> cewToUpdate)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateCamerasInCameraManager(cewToUpdate);
            }));
        }

        /// <summary>
        /// Each camera is updated one at a time, and then one final call with a null camera and
        /// "ReInitHW" reinitialises the hardware once for the whole set.
        /// </summary>
        private void UpdateCamerasInCameraManager(List<CameraSettings> s)
        {
            foreach (var cam in s)
            {
                CamManager.Instance.UpdateCamera(Master, cam);

            }
            //Invoke reinit hardware
            CamManager.Instance.UpdateCamera(Master, null, "ReInitHW");
        }

        /// <summary>
        /// Runs each second while the page is shown. It forces alive checks, then sets
        /// AreAllSelectedDevicesAlive. Any exception is logged, and the property then keeps its
        /// previous value.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            try
            {
                foreach (SensorEthernetWrapper sensorWrapper in this.sensorWrappers)
                {
                    if (sensorWrapper.Status != null)
                    {
                        sensorWrapper.Status.forceAliveCheck();
                    }
                }
                foreach (ComHubEthernetWrapper tMIBWrapper in this.comHubWrappers)
                {
                    if (tMIBWrapper.Status != null)
                    {
                        tMIBWrapper.Status.forceAliveCheck();
                    }
                }
                // Cameras are only checked for whether they can be selected. Their liveness is not
                // polled here.
                foreach (CameraEthernetWrapper cameraWrapper in this.cameraWrappers)
                {
                    if (cameraWrapper.Settings != null)
                    {
                        cameraWrapper.CameraSelectableCheck();
                    }
                }
                // True when at least one row in any of the three lists is marked for change. With
                // nothing selected the gate stays closed.
                bool flag = this.sensorWrappers.Where((SensorEthernetWrapper a) => a.ChangeNetworkSettings).Any<SensorEthernetWrapper>() || this.comHubWrappers.Where((ComHubEthernetWrapper a) => a.ChangeNetworkSettings).Any<ComHubEthernetWrapper>() || this.cameraWrappers.Where((CameraEthernetWrapper a) => a.ChangeNetworkSettings).Any<CameraEthernetWrapper>();
                // Every selected sensor and ComHub must also be alive; camera liveness is not part
                // of the gate. For example, one alive selected sensor plus one dead selected
                // ComHub gives false.
                flag &= this.sensorWrappers.Where((SensorEthernetWrapper a) => a.ChangeNetworkSettings).All((SensorEthernetWrapper b) => b.Status.IsAlive);
                flag &= this.comHubWrappers.Where((ComHubEthernetWrapper a) => a.ChangeNetworkSettings).All((ComHubEthernetWrapper b) => b.Status.IsAlive);
                if (flag)
                {
                    foreach (SensorEthernetWrapper item in sensorWrappers.Where((SensorEthernetWrapper a) => a.ChangeNetworkSettings))
                    {
                        DeviceProxy deviceProxy = Master.GetDeviceProxy(item.Key);
                        var Status = (deviceProxy != null) ? DeviceProxyUtil.TMStatus(deviceProxy) : null;
                        // Also required for every selected sensor: a device proxy must exist, its
                        // TMStatus must not be null, and the mask 3 must be set in
                        // InitializedFields. The first sensor that fails ends the loop with false.
                        if (Status == null || !CalcUtil.IsMaskSet(Status.InitializedFields, 3uL))
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                this.AreAllSelectedDevicesAlive = flag;
            }
            catch (Exception ex)
            {
                LogFileManager.Instance.WriteToLogFile(ex.Message, SwitchLevel.Error);
            }
        }
        #endregion interface

        #region  UI controls
        /// <summary>
        /// Applies the ip settings to all selected devices that are alive.
        /// </summary>
        private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
        {
            // Collects what to send. A sensor or ComHub is included only if it is still in the
            // TISF, alive, marked for change and active. A camera is included only if it is
            // selected and its current and new addresses differ.
            var wrappers = new List<EthernetWrapper>();
            foreach (var wrapper in sensorWrappers)
            {
                if (tisf.Sensors.ContainsKey(wrapper.Key)
                    && wrapper.Status.IsAlive == true
                    && wrapper.ChangeNetworkSettings == true
                    && tisf.Sensors[wrapper.Key].IsActive == true)
                    wrappers.Add(wrapper);
            }
            foreach (var wrapper in comHubWrappers)
            {
                if (tisf.TMIBs.ContainsKey(wrapper.Key)
                        && wrapper.Status.IsAlive == true
                        && wrapper.ChangeNetworkSettings == true
                        && tisf.TMIBs[wrapper.Key].IsActive == true)
                    wrappers.Add(wrapper);
            }
            foreach (var cameraEw in cameraWrappers)
            {
                if (cameraEw.IsSelected && cameraEw.NetworkAddressCurrent != cameraEw.NetworkAddressNew)
                {
                    wrappers.Add(cameraEw);
                }
                else
                {
                    // Selected cameras whose address did not change are deselected, so the UI
                    // matches what is actually sent.
                    cameraEw.IsSelected = false;
                }
            }

            // An empty selection shows an error and starts no batch.
            if (wrappers.Count == 0)
            {
                setErrorMessage(Properties.Resources.str_TWEthernet_NoActiveDevices);
                return;
            }
            sendParamtersToDevices(wrappers.ToArray());
        }

        #region Network Check
        /// <summary>
        /// Checks the IP Settings for conflics
        /// General rule is:
        /// IPs must be unique
        /// Sensor and ComHub IPs must be in the same subnet as the target
        /// Target in same subnet as gateway (if gateway != 0.0.0.0)
        /// Gateway and subnet must be consistent
        /// Subnet must not be chaotic. No ip is everywhere
        /// </summary>
        private void OnTargetNetworkAddressNewChanged(object sender, RoutedEventArgs e)
        {
            checkIPAdresses();
        }

        /// <summary>
        /// Checks the IP Settings for conflics
        /// General rule is:
        /// IPs must be unique
        /// Sensor and ComHub IPs must be in the same subnet as the target
        /// Target in same subnet as gateway (if gateway != 0.0.0.0)
        /// Gateway and subnet must be consistent
        /// Subnet must not be chaotic. No ip is everywhere
        /// </summary>
        private void OnGlobalSubnetNewChanged(object sender, RoutedEventArgs e)
        {
            checkIPAdresses();
        }

        /// <summary>
        /// Checks the IP Settings for conflics
        /// General rule is:
        /// IPs must be unique
        /// Sensor and ComHub IPs must be in the same subnet as the target
        /// Target in same subnet as gateway (if gateway != 0.0.0.0)
        /// Gateway and subnet must be consistent
        /// Subnet must not be chaotic. No ip is everywhere
        /// </summary>
        private void OnGlobalGatewayNewChanged(object sender, RoutedEventArgs e)
        {
            checkIPAdresses();
        }

        /// <summary>
        /// Checks the IP Settings for conflics
        /// General rule is:
        /// IPs must be unique
        /// Sensor and ComHub IPs must be in the same subnet as the target
        /// Target in same subnet as gateway (if gateway != 0.0.0.0)
        /// Gateway and subnet must be consistent
        /// Subnet must not be chaotic. No ip is everywhere
        /// </summary>
        private void OnDeviceNetworkAddressNewChanged(object sender, RoutedEventArgs e)
        {
            checkIPAdresses();
        }

        /// <summary>
        /// Checks the IP Settings for conflics
        /// General rule is:
        /// IPs must be unique
        /// Sensor and ComHub IPs must be in the same subnet as the target
        /// Target in same subnet as gateway (if gateway != 0.0.0.0)
        /// Gateway and subnet must be consistent
        /// Subnet must not be chaotic. No ip is everywhere
        /// </summary>
        private void checkIPAdresses()
        {
            // This flag drops to false as soon as one selected device lies in neither the target
            // subnet nor the gateway subnet. sensorIP and netMask only receive the out values of
            // the subnet checks.
            var isTargetAndGatewayReachableAll = true;
            var sensorIP = default(IPAddress);
            var netMask = default(IPAddress);
            var errorString = string.Empty;
            // An invalid subnet marks its box as an error and adds a message, but the remaining
            // checks still run, so every problem is reported in one pass.
            var validSubnet = NetworkUtil.CheckIfSubnetIsValid(GlobalEthernetSettings.SubnetNew);
            desGlobal.IPBoxSubnetNew.State = validSubnet ? SmartFrame.WPF.Controls.IPAddressState.OK : SmartFrame.WPF.Controls.IPAddressState.ERROR;

            if (!validSubnet)
            {
                errorString = Properties.Resources.str_TWEthernet_InvalidSubnet + System.Environment.NewLine;
            }
            var validGateway = true;

            var hasGateway = !GlobalEthernetSettings.GatewayNew.Equals(System.Net.IPAddress.Any);
            if (hasGateway)
            {
                // A gateway that is set must not be the broadcast address of the subnet and must
                // not be flagged by CheckIfIPAddressIsZero for that subnet.
                validGateway = !NetworkUtil.CheckIfIPAddressIsBroadcast(GlobalEthernetSettings.GatewayNew, GlobalEthernetSettings.SubnetNew) &&
                               !NetworkUtil.CheckIfIPAddressIsZero(GlobalEthernetSettings.GatewayNew, GlobalEthernetSettings.SubnetNew);
            }
            desGlobal.IPBoxGatewayNew.State = validGateway ? SmartFrame.WPF.Controls.IPAddressState.OK : SmartFrame.WPF.Controls.IPAddressState.ERROR;
            if (!validGateway)
            {
                errorString += Properties.Resources.str_TWEthernet_InvalidGateway + System.Environment.NewLine;
            }

            // Only rows marked for change are checked. The query runs lazily, so each of the three
            // loops below evaluates it again against the current lists.
            IEnumerable<EthernetWrapper> enumerable = sensorWrappers.Cast<EthernetWrapper>().Union(comHubWrappers.Cast<EthernetWrapper>()).Where((EthernetWrapper a) => a.ChangeNetworkSettings);
            List<NetworkAddress> list = new List<NetworkAddress>();
            foreach (EthernetWrapper item in enumerable)
            {
                list.AddRange(item.IPToUse);
            }

            // Each device may give several addresses through IPToUse. Any two equal entries make
            // Distinct shorter than the list; for example, three entries with one repeat give 2
            // against 3, and the check fails.
            bool areAllIPsDifferent = (list.Distinct().Count() == list.Count());
            bool areAllIpsDifferentFromTarget = true;

            foreach (EthernetWrapper item in enumerable)
            {
                // A device whose new address equals the target address is invalid, even if it is
                // inside a reachable subnet.
                bool isDifferentFromTarget = !item.NetworkAddressNew.Equals(GlobalEthernetSettings.TargetNetworkAddressNew);
                if (!isDifferentFromTarget)
                {
                    areAllIpsDifferentFromTarget = false;
                }

                bool inTargetSubnet = NetworkUtil.CheckIfNetworkAddressIsInSubnetOfTarget(item.NetworkAddressNew, GlobalEthernetSettings.TargetNetworkAddressNew, GlobalEthernetSettings.SubnetNew, out sensorIP, out netMask);

                // & binds tighter than &&, so the gateway subnet check only runs when a gateway is
                // set and valid.
                bool inGatewaySubnet = (hasGateway & validGateway && NetworkUtil.CheckIfNetworkAddressIsInSubnetOfTarget(item.NetworkAddressNew, GlobalEthernetSettings.GatewayNew, GlobalEthernetSettings.SubnetNew, out sensorIP, out netMask));

                // The per-row validity shown in the UI. It needs the device to be reachable
                // through the target or the gateway subnet, and to differ from the target.
                item.IsNetworkAddressValid = (inTargetSubnet | inGatewaySubnet) & isDifferentFromTarget;
                if (!inTargetSubnet && !inGatewaySubnet)
                {
                    isTargetAndGatewayReachableAll = false;
                }
            }
            if (!isTargetAndGatewayReachableAll)
            {
                errorString += Properties.Resources.str_TWEthernet_TargerOrGatewayNotReachable + System.Environment.NewLine;
            }
            if (!areAllIPsDifferent)
            {
                errorString += Properties.Resources.str_TWEthernet_IPsMustBeDifferent + System.Environment.NewLine;
            }
            if (!areAllIpsDifferentFromTarget)
            {
                errorString += Properties.Resources.str_TWEthernet_IPsMustBeDifferentFromTarget + System.Environment.NewLine;
            }
            // The cast gives null for sensor rows, and checkSDLCNetwork returns empty text for
            // null. Only ComHubs add SDLC messages.
            foreach (var device in enumerable)
            {
                errorString += checkSDLCNetwork(device as ComHubEthernetWrapper);
            }
            // The flag is written through the dispatcher. The SDLC results are left out, so those
            // errors show as text only.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                HaveAllSelectedDevicesValidIPs = isTargetAndGatewayReachableAll & validSubnet & validGateway &
                                                   areAllIpsDifferentFromTarget & areAllIPsDifferent;
            }));
            setErrorMessage(errorString);
        }

        /// <summary>
        /// Checks one ComHub's SDLC settings and returns the message for the first failing rule, or
        /// empty text. The checks run in this order: the ComHub-side IP is set; the SDLC IP is set;
        /// the two IPs differ; they share the SDLC subnet; and, if a gateway is set, it is in that
        /// subnet.
        /// </summary>
        private string checkSDLCNetwork(ComHubEthernetWrapper chEW)
        {
            if (chEW == null)
                return string.Empty;

            IPAddress sensorIP = null;
            IPAddress netMask = null;

            if (chEW.NetworkAddressForSDLCNew.Equals(IPAddress.Any) || chEW.NetworkAddressForSDLCNew.Equals(IPAddress.None))
            {
                return string.Format(Properties.Resources.str_TWEthernet_ComHubIPForSDLCInvalid, chEW.DeviceName) + System.Environment.NewLine;
            }
            if (chEW.NetworkAddressSDLCNew.Equals(IPAddress.Any) || chEW.NetworkAddressSDLCNew.Equals(IPAddress.None))
            {
                return string.Format(Properties.Resources.str_TWEthernet_SDLC_IPInvalid, chEW.DeviceName) + System.Environment.NewLine;
            }
            else if (chEW.NetworkAddressSDLCNew.Equals(chEW.NetworkAddressForSDLCNew))
            {
                return string.Format(Properties.Resources.str_TWEthernet_SDLCIP_Equals_ComHub, chEW.DeviceName) + System.Environment.NewLine;
            }
            else if (!NetworkUtil.CheckIfIPAddressIsInSubnetOfTarget(chEW.NetworkAddressSDLCNew, chEW.NetworkAddressForSDLCNew, chEW.SubnetSDLCNew, out sensorIP, out netMask))
            {
                return string.Format(Properties.Resources.str_TWEthernet_ComHub_SDLC_NotInSubnet, chEW.DeviceName) + System.Environment.NewLine;
            }
            // A gateway of Any or None means no SDLC gateway, so the gateway subnet check is
            // skipped.
            if (chEW.GatewaySDLCNew.Equals(IPAddress.Any) || chEW.GatewaySDLCNew.Equals(IPAddress.None))
                return string.Empty;
            if (!NetworkUtil.CheckIfIPAddressIsInSubnetOfTarget(chEW.NetworkAddressSDLCNew, chEW.GatewaySDLCNew, chEW.SubnetSDLCNew, out sensorIP, out netMask))
            {
                return string.Format(Properties.Resources.str_TWEthernet_SDLCGateway_NotInSubnet, chEW.DeviceName) + System.Environment.NewLine;
            }

            return string.Empty;
        }
        #endregion
        #region UI events Checkbox
        /// <summary>
        /// Always shows the text in red through the dispatcher, so callers on other threads can use
        /// it. An empty message still makes the box visible but blank.
        /// </summary>
        private void setErrorMessage(string message)
        {
            txtInfo.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtInfo.Text = message;
                txtInfo.Visibility = Visibility.Visible;
                txtInfo.Foreground = Brushes.Red;
            }));
        }

        private void OnCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            checkIPAdresses();
            // Marking the event handled stops the routed event from bubbling to outer handlers
            // once the addresses have been checked again.
            e.Handled = true;
        }
        #endregion

        #region Static IP Mapping
        /// <summary>
        /// Reads the mapping of the chosen sensor only. Its row must be active, its bus channel
        /// must be active, and its key must match the static helper's sensor. If there is no such
        /// row, nothing happens.
        /// </summary>
        private void ReadMapping(object sender, RoutedEventArgs e)
        {
            var wrappers = new List<EthernetWrapper>();
            foreach (var wrapper in sensorWrappers)
            {
                var s = tisf.Sensors[wrapper.Key];
                if (s.IsActive
                    && ConnectionManager.Instance.IsChannelActiv(tisf.Bus(s))
                    && s.Key == selectedSensorStatic.Settings.Key)
                        wrappers.Add(wrapper);
            }

            if (wrappers.Count < 1)
                return;

            var concreteArgs = new TISFBatchHelper.EthernetBGWDelegateArguments(wrappers.ToArray(), GlobalEthernetSettings);
            var bgwargs = new BGWArguments(new BGWDelegate[] {
                batchHelper.ReadSensorStaticIPMapping_BGW,
                batchHelper.ReadSensorStaticIPMapping_BGW_GetValues
                },
                concreteArgs);
            // Set before Run, so the read steps can reach the pipeline arguments.
            concreteArgs.bgwArguments = bgwargs;
            bgwargs.Owner = Root as Window;
            bgwargs.FunctionsStartPercentage = new int[] { 40, 60, 80 };
            // When the read completes, the helper is rebuilt so that the values the device
            // returned appear in the UI.
            bgwargs.OnWorkCompleted = UpdateStaticUDPMapping;
            bgwargs.DlgPosition = getPlaceholder();
            bgwargs.FunctionsInfo = new string[] { "Reading static ip mapping" };
            Master.BBGW.Run(bgwargs);
        }

        /// <summary>
        /// Rebuilds the helper from the current combo selection. A new helper starts at slot 1, so
        /// the slot box and target box are reset to slot 1.
        /// </summary>
        private void UpdateStaticUDPMapping(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, Properties.Resources.str_TWEthernet_FuncTitle_SendParameters, Result);

            staticIPWrappers.Clear();
            selectedSensorStatic = new SelectedSensorHelper(cbDevice.SelectedItem as SensorSettings, batchHelper);
            numUpDownStaticIPMap.Value = selectedSensorStatic.MapNb;
            ipaboxTarget.IPAddress = selectedSensorStatic.TargetIPAddress;
            ipaboxTarget.Port = (ushort)selectedSensorStatic.TargetPort;
            staticIPWrappers.Add(selectedSensorStatic);
        }

        /// <summary>
        /// Sends or clears the chosen sensor's mapping, depending on StaticIPEnabled. Both paths
        /// end with the final Ethernet device reset, and their completion callback enables the UI
        /// again.
        /// </summary>
        private void WriteMapping(object sender, RoutedEventArgs e)
        {
            // Saves the edits of the slot on screen into Settings first. Otherwise the batch would
            // send values from before the last edit.
            selectedSensorStatic.UpdateMap();
            DisableStaticUDPUI();
            var wrappers = new List<EthernetWrapper>();
            foreach (var wrapper in sensorWrappers)
            {
                var s = tisf.Sensors[wrapper.Key];
                if (s.IsActive
                    && ConnectionManager.Instance.IsChannelActiv(tisf.Bus(s))
                    && s.Key == selectedSensorStatic.Settings.Key)
                        wrappers.Add(wrapper);
            }

            if (wrappers.Count < 1)
                return;

            // With static IP on, the mapping is sent and read back, and UpdateConnectionStaticUDP
            // switches the sensor to server mode. With it off, the mapping is reset and
            // UpdateConnectionAlive switches the sensor back.
            if (selectedSensorStatic.StaticIPEnabled)
            {
                var concreteArgs = new TISFBatchHelper.EthernetBGWDelegateArguments(wrappers.ToArray(), GlobalEthernetSettings);
                var bgwargs = new BGWArguments(new BGWDelegate[] {
                batchHelper.SendSensorStaticIPMapping_BGW,
                batchHelper.ReadSensorStaticIPMapping_BGW_GetValues
                },
                concreteArgs);
                concreteArgs.bgwArguments = bgwargs;
                bgwargs.Owner = Root as Window;
                bgwargs.FunctionsStartPercentage = new int[] { 40, 60, 80 };
                bgwargs.OnFinalBatch = batchHelper.ResetEthernetDevicesBGW;
                bgwargs.OnWorkCompleted = UpdateConnectionStaticUDP;
                bgwargs.DlgPosition = getPlaceholder();
                bgwargs.FunctionsInfo = new string[] {
                    "Sending static ip mapping",
                    "Reading static ip mapping",
                    "Reset ethernet device" };
                Master.BBGW.Run(bgwargs);
            }
            else
            {
                var concreteArgs = new TISFBatchHelper.EthernetBGWDelegateArguments(wrappers.ToArray(), GlobalEthernetSettings);
                var bgwargs = new BGWArguments(new BGWDelegate[] {
                batchHelper.ResetSensorStaticIPMapping_BGW
                },
                concreteArgs);
                concreteArgs.bgwArguments = bgwargs;
                bgwargs.Owner = Root as Window;
                bgwargs.FunctionsStartPercentage = new int[] { 40, 60, 80 };
                bgwargs.OnFinalBatch = batchHelper.ResetEthernetDevicesBGW;
                bgwargs.OnWorkCompleted = UpdateConnectionAlive;
                bgwargs.DlgPosition = getPlaceholder();
                bgwargs.FunctionsInfo = new string[] {
                    "Sending static ip mapping",
                    "Reading static ip mapping",
                    "Reset ethernet device" };
                Master.BBGW.Run(bgwargs);
            }
        }


        /// <summary>
        /// After a send, each sent sensor becomes a server that is not an alive device, and the UDP
        /// Ethernet connection is rebuilt with those roles.
        /// </summary>
        private void UpdateConnectionStaticUDP(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, Properties.Resources.str_TWEthernet_FuncTitle_SendParameters, Result);
            foreach (var ew in (Context as TISFBatchHelper.EthernetBGWDelegateArguments).wrapperList)
            {
                var sens = tisf.Sensors[ew.Key];
                sens.IsServer = true;
                sens.IsAliveDevice = false;
            }
            Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
            EnableStaticUDPUI();
        }

        /// <summary>
        /// The opposite of UpdateConnectionStaticUDP: each sensor becomes a client and an alive
        /// device again before the UDP Ethernet connection is rebuilt.
        /// </summary>
        private void UpdateConnectionAlive(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            BatchBackgroundWorker.OnWorkCompleted(txtInfo, Properties.Resources.str_TWEthernet_FuncTitle_SendParameters, Result);
            foreach (var ew in (Context as TISFBatchHelper.EthernetBGWDelegateArguments).wrapperList)
            {
                var sens = tisf.Sensors[ew.Key];
                sens.IsServer = false;
                sens.IsAliveDevice = true;
            }
            Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
            EnableStaticUDPUI();
        }

        /// <summary>
        /// A new helper is built for the newly chosen sensor, so edits to the slot on screen that
        /// were not written with UpdateMap are dropped.
        /// </summary>
        private void cbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            staticIPWrappers.Clear();
            selectedSensorStatic = new SelectedSensorHelper(cbDevice.SelectedItem as SensorSettings, batchHelper);
            // Resets the slot box to 1, which matches the new helper's default slot.
            // UpdateEthernetSettingsUI then fills in the rest.
            numUpDownStaticIPMap.Value = 1;
            UpdateEthernetSettingsUI();
            staticIPWrappers.Add(selectedSensorStatic);

            if (!ConnectionManager.Instance.IsChannelActiv(tisf.Bus(cbDevice.SelectedItem as SensorSettings)))
                DisableStaticUDPUI();
            else
                EnableStaticUDPUI();
        }
        /// <summary>
        /// Blocks sending while any two active slots collide on target IP or client ID, and shows
        /// lblError instead.
        /// </summary>
        private void ValidateCurrentMapping()
        {
            if (!selectedSensorStatic.ValidateMapping())
            {
                btnSendMapping.IsEnabled = false;
                lblError.Visibility = Visibility.Visible;
            }
            else
            {
                btnSendMapping.IsEnabled = true;
                lblError.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Reading, sending and changing the device are all locked together, so no second mapping
        /// batch can start before a completion callback enables them again.
        /// </summary>
        private void DisableStaticUDPUI()
        {
            btnReadMapping.IsEnabled = false;
            btnSendMapping.IsEnabled = false;
            cbDevice.IsEnabled = false;
        }

        private void EnableStaticUDPUI()
        {
            btnReadMapping.IsEnabled = true;
            btnSendMapping.IsEnabled = true;
            cbDevice.IsEnabled = true;
        }

        /// <summary>
        /// Copies the helper's slot values into the controls and checks the mapping again. The
        /// client ID is shown in lowercase hex, so 255 appears as "ff".
        /// </summary>
        private void UpdateEthernetSettingsUI()
        {
            if (selectedSensorStatic == null)
                return;
            ipaboxTarget.IPAddress = selectedSensorStatic.TargetIPAddress;
            ipaboxTarget.Port = (ushort)selectedSensorStatic.TargetPort;
            numUpDownStaticIPMap.Value = selectedSensorStatic.MapNb;
            tbTargetClientID.Text = selectedSensorStatic.TargetClientID.ToString("x");
            cbMapActive.IsChecked = selectedSensorStatic.MapActive;
            ValidateCurrentMapping();
        }

        /// <summary>
        /// The new IP is stored in Settings at once, so the validation that follows covers this
        /// edit.
        /// </summary>
        private void OnStaticIPChanged(object sender, RoutedEventArgs e)
        {
            if (selectedSensorStatic == null)
                return;

            var ipb = sender as IPAddressBox;
            selectedSensorStatic.TargetIPAddress = ipb.IPAddress;
            selectedSensorStatic.UpdateMap();

            ValidateCurrentMapping();
        }
        /// <summary>
        /// IPAddressBox gives the port; it is widened to uint here and cut back to ushort when
        /// UpdateMap stores it.
        /// </summary>
        private void OnStaticIPPortChanged(object sender, RoutedEventArgs e)
        {

            if (selectedSensorStatic == null)
                return;

            var ipb = sender as IPAddressBox;
            selectedSensorStatic.TargetPort = ipb.Port;
            selectedSensorStatic.UpdateMap();

            ValidateCurrentMapping();
        }
        /// <summary>
        /// The MapNb setter saves the old slot and loads the new one. The UI refresh then shows the
        /// slot actually selected, so an input of 4 is dropped and the box shows the current slot
        /// again.
        /// </summary>
        private void OnMabNbChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is NumericUpDown) || selectedSensorStatic == null)
                return;

            var nbUD = sender as NumericUpDown;
            selectedSensorStatic.MapNb = (ushort)nbUD.Value;
            UpdateEthernetSettingsUI();
        }
        private void OnClientIDChanged(object sender, RoutedEventArgs e)
        {
            if (selectedSensorStatic == null)
                return;

            uint t = 0;
            try
            {
                // The text is parsed as hex: "1A" gives 26. Text that does not parse throws, and
                // the exception is swallowed, leaving the stored ID unchanged. After a successful
                // parse the refresh writes the ID back in lowercase, so "0FF" becomes "ff".
                t = uint.Parse(tbTargetClientID.Text, NumberStyles.HexNumber);
                selectedSensorStatic.TargetClientID = t;
                selectedSensorStatic.UpdateMap();
                UpdateEthernetSettingsUI();
            }
            catch { }
        }
        /// <summary>
        /// Takes the checkbox state, stores it in the current slot and checks again, so turning a
        /// slot on can at once reveal a collision with another active slot.
        /// </summary>
        private void OnMapActiveChanged(object sender, RoutedEventArgs e)
        {
            if (selectedSensorStatic == null)
                return;

            selectedSensorStatic.MapActive = (sender as CheckBox).IsChecked.Value;
            selectedSensorStatic.UpdateMap();
            UpdateEthernetSettingsUI();
        }
        #endregion
        #endregion
    }
}
