/*
 * Shows one DataRecorderDevice in form controls and writes the user's edits back to it. Assigning
 * the DataRecorderDevice property moves the PropertyChanged subscription from the old device to
 * the new one and fills every control from the new device. After that, OnPropertyChanged copies
 * device updates to the controls through the dispatcher. Text edits are parsed and checked, and a
 * salmon background marks rejected input. Toggles write to the device and raise the bubbling
 * DataRecorderCommand routed event with a command type. Two private flags hold back command events
 * and date write-back while controls are filled.
 */
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using SmartFrame.App;

namespace SmartFrame.Modules.View.DataRecorder
{
    /// <summary>
    /// Interaction logic for DataRecorderDevicePanel.xaml
    /// </summary>
    public partial class DataRecorderDevicePanel : UserControl
    {
        #region members
        /// <summary>
        /// Set to false while the device callback fills the controls, so the Checked handlers fired
        /// by those assignments send no DataRecorderCommand. raiseDataRecorderCommandEvent returns
        /// early while this is false.
        /// </summary>
        private bool isDataRecorderCommandEnabled = true;
        /// <summary>
        /// DateChanged ignores text changes while this is false. It starts false and becomes true
        /// only after a device has been assigned and its dates written into the boxes, so filling
        /// tbStartDate/tbEndDate never writes back into the device.
        /// </summary>
        private bool saveDateChange = false;

        /// <summary>
        /// Defaults to true. Its callback passes the new value to EnableDeviceSettings, which
        /// switches the device-settings group.
        /// </summary>
        public static readonly DependencyProperty IsDeviceSettingsEnabledProperty =
            DependencyProperty.Register(
            "IsDeviceSettingsEnabled",
            typeof(bool),
            typeof(DataRecorderDevicePanel),
            new PropertyMetadata(true, OnIsDeviceSettingsEnabledPropertyChanged)
            );

        #endregion

        #region Constructor

        /// <summary>
        /// The control's Language is set from the current culture before InitializeComponent, so
        /// WPF formats dates and numbers in the markup with the user's culture and not its en-US
        /// default. The unit type list starts from the no-argument GetPossibleUnitTypes and is
        /// replaced once a device is assigned.
        /// </summary>
        public DataRecorderDevicePanel()
        {
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            InitializeComponent();

            cbUnitType.ItemsSource = DataRecorderDevice.GetPossibleUnitTypes();
        }
        #endregion

        #region DPP DataRecorderDevicePlayer
        /// <summary>
        /// The default is a DataRecorderDevice created at registration. WPF does not run the change
        /// callback for a default value, so until a device is assigned explicitly nothing is
        /// subscribed and no control is filled from it.
        /// </summary>
        public static readonly DependencyProperty DataRecorderDeviceProperty =
            DependencyProperty.Register(
            "DataRecorderDevice",
            typeof(DataRecorderDevice),
            typeof(DataRecorderDevicePanel),
            new PropertyMetadata(new DataRecorderDevice(), OnDataRecorderDevicePropertyChanged));

        public DataRecorderDevice DataRecorderDevice
        {
            get
            {
                return (DataRecorderDevice)GetValue(DataRecorderDeviceProperty);
            }

            set
            {
                SetValue(DataRecorderDeviceProperty, value);
            }
        }

        /// <summary>
        /// Runs on each assignment. It detaches the panel's handler from the old device first, so
        /// an old device no longer updates this panel. It then attaches to the new device and
        /// copies every field into the controls while the two guard flags are off.
        /// </summary>
        private static void OnDataRecorderDevicePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DataRecorderDevicePanel panel = source as DataRecorderDevicePanel;

            if (e.OldValue != null)
            {
                (e.OldValue as DataRecorderDevice).PropertyChanged -= panel.OnPropertyChanged;
            }

            if (e.NewValue != null)
            {
                DataRecorderDevice recorder = e.NewValue as DataRecorderDevice;
                recorder.PropertyChanged += panel.OnPropertyChanged;
                // Turning commands off here means the IsChecked assignments below cannot raise
                // commands until the flag is set back to true.
                panel.isDataRecorderCommandEnabled = false;
                panel.saveDateChange = false;

                // CONSTS.EPOCH means "no date", and the current time is shown in its place. Dates
                // are stored in UTC and displayed in local time. DateChanged converts them back
                // with ToUniversalTime, so the same text round-trips to the same value.
                panel.tbStartDate.Text = (recorder.StartDate != CONSTS.EPOCH ? recorder.StartDate.ToLocalTime() : DateTime.UtcNow.ToLocalTime()).ToString();
                panel.tbEndDate.Text = (recorder.EndDate != CONSTS.EPOCH ? recorder.EndDate.ToLocalTime() : DateTime.UtcNow.ToLocalTime()).ToString();

                // Date write-back is turned back on only after both boxes are filled. Otherwise a
                // device whose dates are EPOCH would have the displayed current time stored in it.
                panel.saveDateChange = true;

                panel.cbLimitIDRange.IsChecked = recorder.UseIDRangeLimit;
                // IDs are shown in hex with a 0x prefix, for example 255 becomes "0xFF". The ID
                // text handlers strip that prefix before parsing, and setting this text runs them,
                // which stores the same value again.
                panel.tbIDStart.Text = string.Format("0x{0:X}", recorder.IDRangeStart);
                panel.tbIDEnd.Text = string.Format("0x{0:X}", recorder.IDRangeEnd);

                panel.cbFilterCustom.IsChecked = recorder.FilterCustomMessage;
                panel.tbIDStartRec.Text = string.Format("0x{0:X}", recorder.IDRangeRecStart);
                panel.tbIDEndRec.Text = string.Format("0x{0:X}", recorder.IDRangeRecEnd);
                
                panel.tbEndlessLoop.IsChecked = recorder.EndlessLoop;
                panel.tbAutostart.IsChecked = recorder.Autostart;
                panel.cbObjectData.IsChecked = recorder.FilterObjectData;
                panel.cbSensorControl.IsChecked = recorder.FilterSensorControl;
                panel.cbTimeStamp.IsChecked = recorder.UseTimestampLimits;
                panel.tbRecordTimestamp.IsChecked = recorder.RecordTimestamp;
                panel.pbFilleLevel.Value = recorder.FillLevel;
                // Setting this text runs OnMaxNrMessagesChanged, which parses it and stores it in
                // MaxNrMessages.
                panel.tbMaxNrMessages.Text = recorder.MaxNrMessages.ToString();

                // The DataContext is set on these three toggles only; every other control is
                // filled by direct assignment in this method.
                panel.tbAutostart.DataContext = recorder;
                panel.tbEndlessLoop.DataContext = recorder;
                panel.tbRecordTimestamp.DataContext = recorder;
                // Commands are enabled again from here on, so the checkbox and selection
                // assignments that follow run with command raising allowed.
                panel.isDataRecorderCommandEnabled = true;

                // Assigned before SelectedItem is set below, so that the device's UnitType is
                // looked up in the list that matches its device kind.
                panel.cbUnitType.ItemsSource = DataRecorderDevice.GetPossibleUnitTypes(!recorder.IsDeviceTMIB);
                
                //event triggers
                panel.cbStatistic.IsChecked = recorder.FilterStatistics;
                panel.cbEventTriggers.IsChecked = recorder.FilterEventTrigger;
                panel.cbPerVehicleData.IsChecked = recorder.FilterPerVehicleData;
                // The custom filter controls are hidden when statistics filtering is on together
                // with at least one of the event-trigger or per-vehicle filters. For example,
                // Statistics on, EventTrigger off and PerVehicle on collapses them, while
                // Statistics off shows them. IsCustomFilterEnabled also sets these five controls'
                // visibility.
                Visibility vis = recorder.FilterStatistics && (recorder.FilterEventTrigger || recorder.FilterPerVehicleData) ?
                   Visibility.Collapsed : Visibility.Visible;
                panel.cbFilterCustom.Visibility = vis;
                panel.lblCustomStart.Visibility = vis;
                panel.lblCustomEnd.Visibility = vis;
                panel.tbIDEndRec.Visibility = vis;
                panel.tbIDStartRec.Visibility = vis;

                //device setting
                panel.cbUnitType.SelectedItem = recorder.UnitType;
                // The ID label names a TMIB ID or a sensor ID, depending on the device kind.
                panel.lblDeviceID.Content = recorder.IsDeviceTMIB ? Properties.Resources.str_TMIB_ID : Properties.Resources.str_SensorID;
                // A DeviceID of -1 means no ID has been received. It is shown as a red "not
                // received" text, and OnPropertyChanged applies the same rule when DeviceID
                // changes later.
                if (recorder.DeviceID != -1)
                {
                    panel.tbDeviceID.Text = recorder.DeviceID.ToString();
                    panel.tbDeviceID.Foreground = Brushes.Black;
                    
                }
                else
                {
                    panel.tbDeviceID.Text = Properties.Resources.str_NotReceived;
                    panel.tbDeviceID.Foreground = Brushes.Red;
                }
                // For a TMIB device this box shows the DeviceID within 48–51. For any other device
                // it shows the CoProcessorID within 52–55.
                panel.nudCoProID.Value = recorder.IsDeviceTMIB ? recorder.DeviceID : recorder.CoProcessorID;
                panel.nudCoProID.Minimum = recorder.IsDeviceTMIB ? 48 : 52;
                panel.nudCoProID.Maximum = recorder.IsDeviceTMIB ? 51 : 55;
                // Applies the current IsDeviceSettingsEnabled value again, because the coprocessor
                // controls' visibility depends on the device kind just assigned.
                panel.EnableDeviceSettings(panel.IsDeviceSettingsEnabled);
                panel.tbBusNr.Text = recorder.BusNr.ToString();
            }
        }
        #endregion

        #region DPP IsCustomFilterEnabled
        /// <summary>
        /// IsCustomFilterEnabled is registered through PropertyProxy with a default of false, and
        /// its wrapper uses the proxy's Property.
        /// </summary>
        public static PropertyProxy<bool, DataRecorderDevicePanel> IsCustumFilterEnabledProxy =
           new PropertyProxy<bool, DataRecorderDevicePanel>("IsCustomFilterEnabled", false,
           OnIsCustomFilterPropertyEnabledChanged);
        public bool IsCustomFilterEnabled
        {
            get
            {
                return (bool)GetValue(IsCustumFilterEnabledProxy.Property);
            }
            set
            {
                SetValue(IsCustumFilterEnabledProxy.Property, value);
            }
        }
        /// <summary>
        /// Shows or collapses the five custom-filter controls. Each change is queued with
        /// BeginInvoke, so it runs after the current call returns and can replace a visibility the
        /// device callback has just set.
        /// </summary>
        private static void OnIsCustomFilterPropertyEnabledChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DataRecorderDevicePanel drdp = source as DataRecorderDevicePanel;
            if (drdp == null)
                return;

            Visibility vis = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;

            drdp.cbFilterCustom.Dispatcher.BeginInvoke(new Action(() =>
                {
                    drdp.cbFilterCustom.Visibility = vis;
                }));
            drdp.tbIDStartRec.Dispatcher.BeginInvoke(new Action(() =>
            {
                drdp.tbIDStartRec.Visibility = vis;
            }));
            drdp.tbIDEndRec.Dispatcher.BeginInvoke(new Action(() =>
            {
                drdp.tbIDEndRec.Visibility = vis;
            }));
            drdp.lblCustomStart.Dispatcher.BeginInvoke(new Action(() =>
            {
                drdp.lblCustomStart.Visibility = vis;
            }));
            drdp.lblCustomEnd.Dispatcher.BeginInvoke(new Action(() =>
            {
                drdp.lblCustomEnd.Visibility = vis;
            }));
        }
        #endregion

        #region DPP IsDeviceSettingsEnabled
        public bool IsDeviceSettingsEnabled
        {
            get
            {
                return (bool)GetValue(IsDeviceSettingsEnabledProperty);
            }
            set
            {
                SetValue(IsDeviceSettingsEnabledProperty, value);
            }
        }

        /// <summary>
        /// Passes the new value to EnableDeviceSettings. A source that is not a panel is ignored.
        /// </summary>
        private static void OnIsDeviceSettingsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DataRecorderDevicePanel drdp = source as DataRecorderDevicePanel;
            if (drdp == null)
                return;

            drdp.EnableDeviceSettings((bool)args.NewValue);
        }
        #endregion

        #region DPP IsDeviceAlive
        /// <summary>
        /// Defaults to true. Its callback enables or disables the operating controls through
        /// EnableControls.
        /// </summary>
        public static readonly DependencyProperty IsDeviceAliveProperty =
            DependencyProperty.Register(
            "IsDeviceAlive",
            typeof(bool),
            typeof(DataRecorderDevicePanel),
            new PropertyMetadata(true, OnIsDeviceAlivePropertyChanged)
            );

        public bool IsDeviceAlive
        {
            get
            {
                return (bool)GetValue(IsDeviceAliveProperty);
            }
            set
            {
                SetValue(IsDeviceAliveProperty, value);
            }
        }

        private static void OnIsDeviceAlivePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DataRecorderDevicePanel drdp = source as DataRecorderDevicePanel;
            if (drdp == null)
                return;

            drdp.EnableControls((bool)args.NewValue);
        }
        /// <summary>
        /// Switches the buttons, fill level, replay status and both option groups together in one
        /// queued dispatcher action. The device-settings group is left to EnableDeviceSettings.
        /// </summary>
        private void EnableControls(bool enable)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                spButtons.IsEnabled = enable;
                spFillLevel.IsEnabled = enable;
                spReplayStatus.IsEnabled = enable;
                grpPlaybackOptions.IsEnabled = enable;
                grpRecordingOptions.IsEnabled = enable;              
            }));
        }
        /// <summary>
        /// Besides enabling the group, it shows the coprocessor ID label and box only for devices
        /// that are not TMIB. DataRecorderDevice is read when the queued action runs, not when this
        /// method is called.
        /// </summary>
        private void EnableDeviceSettings(bool enable)
        {
            grpDeviceSettings.Dispatcher.BeginInvoke(new Action(() =>
            {
                grpDeviceSettings.IsEnabled = enable;
                lblCoProID.Visibility = !DataRecorderDevice.IsDeviceTMIB ? Visibility.Visible : Visibility.Collapsed;
                nudCoProID.Visibility = !DataRecorderDevice.IsDeviceTMIB ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
        #endregion
        #region btnsCommand
        /// <summary>
        /// Recording options are locked before the RECORD command is sent, and Stop unlocks them.
        /// Both happen even when the command itself is held back.
        /// </summary>
        private void OnbtnRecordClicked(object sender, RoutedEventArgs e)
        {
            grpRecordingOptions.IsEnabled = false;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.RECORD);
        }

        private void OnbtnPlayClicked(object sender, RoutedEventArgs e)
        {
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.PLAY);
        }

        private void OnbtnStopClicked(object sender, RoutedEventArgs e)
        {
            grpRecordingOptions.IsEnabled = true;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.STOP);
        }

        private void OnbtnDeleteClicked(object sender, RoutedEventArgs e)
        {
            // The buttons are given as [no, yes], and only a result of 2, matched here to yesVal
            // in the second position, raises DELETE. Any other result leaves the recorded data
            // alone.
            if (WPF.Controls.MessageBox.Show(this, Properties.Resources.str_DeleteRecordedDataQuestion, Properties.Resources.str_DeleteRecordedDataCaption,
                new List<string>() { App.Properties.Resources.noVal, App.Properties.Resources.yesVal }, MessageBoxImage.Question) == 2)
            {
                raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.DELETE);
            }
        }

        /// <summary>
        /// Shared by both date boxes, which are told apart by sender. The text is parsed with the
        /// current culture and converted from local time to UTC; for example, 12:00 typed at UTC+2
        /// is stored as 10:00 UTC. Unparsable text leaves the device unchanged and turns the box
        /// salmon.
        /// </summary>
        private void DateChanged(object sender, TextChangedEventArgs e)
        {
            if (!saveDateChange)
                return;

            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            DateTime newDate;
            if (DateTime.TryParse(textBox.Text, out newDate))
            {
                textBox.Background = Brushes.White;
                if (textBox == tbStartDate)
                {
                    DataRecorderDevice.StartDate = newDate.ToUniversalTime();
                }
                else if (textBox == tbEndDate)
                {
                    DataRecorderDevice.EndDate = newDate.ToUniversalTime();
                }
            }
            else
            {
                textBox.Background = Brushes.Salmon;
            }
        }

        /// <summary>
        /// Every update is queued with Dispatcher.BeginInvoke, so this handler may be called from
        /// any thread. Each queued action reads DataRecorderDevice when it runs, not the sender.
        /// Property names not listed here are ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DataRecorderDevice)
            {
                if (e.PropertyName == "FillLevel")
                {
                    pbFilleLevel.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        pbFilleLevel.Value = DataRecorderDevice.FillLevel;
                    }));
                }
                else if (e.PropertyName == "IsRecording" || e.PropertyName == "IsRecordingPending")
                {
                    elipseRecording.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Recording (red) takes precedence over pending (orange); otherwise the
                        // indicator is gray.
                        elipseRecording.Fill = DataRecorderDevice.IsRecording ? Brushes.Red : (DataRecorderDevice.IsRecordingPending ? Brushes.Orange : Brushes.Gray);
                    }));
                }
                else if (e.PropertyName == "IsPlaying" || e.PropertyName == "IsPlayingPending")
                {
                    elipsePlaying.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Playing is light green, pending is orange, and idle is gray.
                        elipsePlaying.Fill = DataRecorderDevice.IsPlaying ? Brushes.LightGreen : (DataRecorderDevice.IsPlayingPending ? Brushes.Orange : Brushes.Gray);
                    }));
                    // While playing, the replay status is shown and the fill level bar and label
                    // are hidden. Hidden keeps their layout space, so the panel does not resize.
                    spReplayStatus.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        spReplayStatus.Visibility = DataRecorderDevice.IsPlaying ? Visibility.Visible : Visibility.Hidden;
                    }));
                    pbFilleLevel.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        pbFilleLevel.Visibility = DataRecorderDevice.IsPlaying ? Visibility.Hidden : Visibility.Visible;
                    }));
                    lblFillLevel.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        lblFillLevel.Visibility = DataRecorderDevice.IsPlaying ? Visibility.Hidden : Visibility.Visible;
                    }));
                }
                else if (e.PropertyName == "PlayBlockIndex" || e.PropertyName == "PlayBlockAddress")
                {
                    // A change to either half of the play position recomputes the slider from both
                    // halves and the saved extent.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        updateSlider();
                    }));
                }
                else if (e.PropertyName == "SaveBlockIndex" || e.PropertyName == "SaveBlockAddress")
                {
                    sliderPlayback.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Splits the 0–100 percentage scale that updateSlider writes into one tick
                        // per saved block. For example, SaveBlockIndex 3 gives a frequency of 25.
                        sliderPlayback.TickFrequency = 100f / (DataRecorderDevice.SaveBlockIndex + 1f);
                    }));
                }
                else if (e.PropertyName == "CurrentTime")
                {
                    tbCurrentTimestamp.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbCurrentTimestamp.Text = DataRecorderDevice.CurrentTime.ToLocalTime().ToString();
                    }));
                }
                else if (e.PropertyName == "UnitType")
                {
                    cbUnitType.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        cbUnitType.SelectedItem = DataRecorderDevice.UnitType;
                    }));
                }
                else if (e.PropertyName == "DeviceID")
                {
                    tbDeviceID.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Same rule as in the device callback: -1 shows a red "not received" text.
                        if (DataRecorderDevice.DeviceID != -1)
                        {
                            tbDeviceID.Text = DataRecorderDevice.DeviceID.ToString();
                            tbDeviceID.Foreground = Brushes.Black;
                            
                        }
                        else
                        {
                            tbDeviceID.Text = Properties.Resources.str_NotReceived; 
                            tbDeviceID.Foreground = Brushes.Red;

                        }
                    }));
                }
                else if(e.PropertyName == "IsCoProcessorIDUnique")
                {
                    nudCoProID.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A duplicate coprocessor ID turns the box salmon and adds a tooltip that
                        // names the bus number. A unique ID clears both.
                        nudCoProID.TextBackground = (DataRecorderDevice.IsCoProcessorIDUnique ? Brushes.White : Brushes.Salmon);
                        nudCoProID.ToolTip = DataRecorderDevice.IsCoProcessorIDUnique ? null : String.Format(Properties.Resources.str_DuplicateCoProcessorID, DataRecorderDevice.BusNr);
                    }));
                }
                else if (e.PropertyName == "BusNr")
                {
                    tbBusNr.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbBusNr.Text = DataRecorderDevice.BusNr.ToString();
                    }));
                }
            }
        }
        /// <summary>
        /// Turns block index and address into one linear position: the index is shifted left by 17
        /// bits and ORed with the address, then the result is taken as a percentage of the saved
        /// extent. For example, saved 2:0 gives 262144 and play 1:0 gives 131072, which is 50. An
        /// extent of zero leaves the slider at 0, where float division would give NaN or infinity.
        /// </summary>
        private void updateSlider()
        {
            UInt64 maxLocation = ((UInt64)DataRecorderDevice.SaveBlockIndex << 17) | ((UInt32)DataRecorderDevice.SaveBlockAddress);
            UInt64 playLocation = ((UInt64)DataRecorderDevice.PlayBlockIndex << 17) | ((UInt32)DataRecorderDevice.PlayBlockAddress); ;
            float sliderVal = 0;
            if (maxLocation != 0)
            {
                sliderVal = ((float)playLocation / maxLocation) * 100;
            }
            sliderPlayback.Value = sliderVal;
        }
        /// <summary>
        /// Each toggle handler writes its value to the device first and then raises the matching
        /// command, so the event's Device already carries the new setting.
        /// </summary>
        private void OntbAutostartChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.Autostart = tbAutostart.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.AUTOSTART);
        }

        private void OntbEndlessLoopChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.EndlessLoop = tbEndlessLoop.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.ENDLESSLOOP);
        }
        /// <summary>
        /// The statistics, event-trigger and per-vehicle toggles all send FILTER_STATEVENT. The
        /// event carries only the type and the device, so which flag changed can be seen only in
        /// the device's current values.
        /// </summary>
        private void OncbStatisticsChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterStatistics = cbStatistic.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT);
        }
        private void OncbEventTriggerChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterEventTrigger = cbEventTriggers.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT);
        }
        private void OncbPerVehicleDataChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterPerVehicleData = cbPerVehicleData.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_STATEVENT);
        }
        /// <summary>
        /// The sensor-control and object-data handlers both re-evaluate the object-data warning
        /// before sending their own command type.
        /// </summary>
        private void OncbSensorControlChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterSensorControl = cbSensorControl.IsChecked.Value;
            CheckStatusAndObjectFilter();
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_CONTROL);
        }
        private void OncbObjectDataChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterObjectData = cbObjectData.IsChecked.Value;
            CheckStatusAndObjectFilter();
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_OBJECT);
        }
        /// <summary>
        /// The warning appears only when object data is filtered while sensor control is not. For
        /// example, object data on and sensor control off shows it.
        /// </summary>
        private void CheckStatusAndObjectFilter()
        {
            Visibility vis = cbObjectData.IsChecked.Value && !cbSensorControl.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;

            tbObjectDataWarning.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbObjectDataWarning.Visibility = vis;
            }));
        }
        private void OntbRecordTimestampChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.RecordTimestamp = tbRecordTimestamp.IsChecked.Value;
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.RECORDTIMESTAMP);
        }
        /// <summary>
        /// Only updates the device and enables or disables the two date boxes; no command is
        /// raised.
        /// </summary>
        private void OncbUseTimestampChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.UseTimestampLimits = cbTimeStamp.IsChecked.Value;
            tbStartDate.IsEnabled = DataRecorderDevice.UseTimestampLimits;
            tbEndDate.IsEnabled = DataRecorderDevice.UseTimestampLimits;
        }
        /// <summary>
        /// Like the timestamp toggle, it updates the device and the ID boxes' enabled state without
        /// raising a command.
        /// </summary>
        private void OncbLimitIDRangeChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.UseIDRangeLimit = cbLimitIDRange.IsChecked.Value;
            tbIDStart.IsEnabled = DataRecorderDevice.UseIDRangeLimit;
            tbIDEnd.IsEnabled = DataRecorderDevice.UseIDRangeLimit;
        }
        /// <summary>
        /// Re-runs both recording-range handlers with null arguments to check the current text and
        /// store it. Start is checked first against the stored end, then end against the possibly
        /// updated start. The handlers never read the arguments, so null is accepted.
        /// </summary>
        private void OncbFilterCustomChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.FilterCustomMessage = cbFilterCustom.IsChecked.Value;
            tbIDStartRec.IsEnabled = DataRecorderDevice.FilterCustomMessage;
            tbIDEndRec.IsEnabled = DataRecorderDevice.FilterCustomMessage;
            //this triggers the range check and adjustment;
            OnIDStartRecChanged(this, null);
            OnIDEndRecChanged(this, null);
            raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType.FILTER_CUSTOM);
        }
        /// <summary>
        /// AllowHexSpecifier rejects a "0x" prefix, so an optional one is stripped first, in any
        /// case; "0x1A" parses as 26. A value is stored only if it is at most 0x800 and not above
        /// the stored IDRangeEnd. Empty or non-hex text, or an out-of-range value, leaves the
        /// device unchanged and turns the box salmon.
        /// </summary>
        private void OnIDStartChanged(object sender, TextChangedEventArgs e)
        {
            UInt32 id = 0;
            bool valid = false;
            string text = tbIDStart.Text;

            //remove 0x if it is there
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);

            if (UInt32.TryParse(text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out id))
            {
                if (id <= 0x800 && id <= DataRecorderDevice.IDRangeEnd)
                {
                    DataRecorderDevice.IDRangeStart = id;
                    valid = true;
                }
            }

            tbIDStart.Background = valid ? Brushes.White : Brushes.Salmon;
        }

        /// <summary>
        /// The end must be at most 0x800 and not below the stored IDRangeStart. Each bound is
        /// checked against the other's stored value. Moving a range from 0x10–0x20 up to
        /// 0x100–0x200 therefore needs the end raised first, because a start of 0x100 is rejected
        /// while the end is still 0x20.
        /// </summary>
        private void OnIDEndChanged(object sender, TextChangedEventArgs e)
        {
            UInt32 id = 0;
            bool valid = false;
            string text = tbIDEnd.Text;
            //remove 0x if it is there
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);

            if (UInt32.TryParse(text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out id))
            {
                if (id <= 0x800 && id >= DataRecorderDevice.IDRangeStart)
                {
                    DataRecorderDevice.IDRangeEnd = id;
                    valid = true;
                }
            }

            tbIDEnd.Background = valid ? Brushes.White : Brushes.Salmon;
        }

        /// <summary>
        /// Ignores text changes raised before the control has finished initializing. Zero and
        /// positive integers are stored. Negative or non-numeric text leaves MaxNrMessages
        /// unchanged and turns the box salmon.
        /// </summary>
        private void OnMaxNrMessagesChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsInitialized)
                return;

            Int32 nrMessages = -1;
            if (Int32.TryParse(tbMaxNrMessages.Text, out nrMessages))
            {
                if (nrMessages >= 0)
                {
                    DataRecorderDevice.MaxNrMessages = nrMessages;
                    tbMaxNrMessages.Background = Brushes.White;
                }
                else
                {
                    tbMaxNrMessages.Background = Brushes.Salmon;
                }
            }
            else
            {
                tbMaxNrMessages.Background = Brushes.Salmon;
            }
        }

        /// <summary>
        /// Unboxes the selected item as a UnitType and writes it straight to the device, without
        /// raising a command.
        /// </summary>
        private void OncbUnitTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRecorderDevice.UnitType = (UnitType)cbUnitType.SelectedItem;
        }

        /// <summary>
        /// Copies the numeric box's Value into CoProcessorID. The box's Minimum and Maximum for the
        /// device kind are set in the device callback.
        /// </summary>
        private void OnnudCoProIDChanged(object sender, RoutedEventArgs e)
        {
            DataRecorderDevice.CoProcessorID = nudCoProID.Value;
        }

        #endregion

        #region DataRecorderCommandEvent

        /// <summary>
        /// Adds and removes handlers through the routed event system, so they can also be attached
        /// on any ancestor element.
        /// </summary>
        public event DataRecorderCommandEventHandler DataRecorderCommand
        {
            // Add and remove methods have the following actions:
            // 1. Take a delegate of CustomEventHandler as a parameter.
            // 2. Register the handler through the AddHandler and RemoveHandler methods respectively.
            add { this.AddHandler(DataRecorderCommandEvent, value); }
            remove { this.RemoveHandler(DataRecorderCommandEvent, value); }
        }

        /// <summary>
        /// Bubbles, so any element above the panel can handle commands from one or more panels.
        /// </summary>
        public static readonly RoutedEvent DataRecorderCommandEvent = EventManager.RegisterRoutedEvent(
            "DataRecorderCommand",
            RoutingStrategy.Bubble,
            typeof(DataRecorderCommandEventHandler),
            typeof(DataRecorderDevicePanel));

        /// <summary>
        /// Sends nothing while the panel is being filled, or while an assigned device reports that
        /// the recorder is not alive. A null device does not hold back the event. The args carry
        /// the command type and the current device.
        /// </summary>
        private void raiseDataRecorderCommandEvent(DataRecorderCommandEventArgs.EventType type)
        {
            if (!isDataRecorderCommandEnabled || (DataRecorderDevice != null && !DataRecorderDevice.IsRecorderAlive))
                return;

            DataRecorderCommandEventArgs args = new DataRecorderCommandEventArgs(DataRecorderCommandEvent, this);
            args.Type = type;
            args.Device = DataRecorderDevice;
            RaiseEvent(args);
        }

        #endregion

        /// <summary>
        /// Same parsing and limits as the ID start handler, but for the recording range. The start
        /// must be at most 0x800 and not above the stored IDRangeRecEnd.
        /// </summary>
        private void OnIDStartRecChanged(object sender, TextChangedEventArgs e)
        {
            UInt32 id = 0;
            bool valid = false;
            string text = tbIDStartRec.Text;

            //remove 0x if it is there
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);

            if (UInt32.TryParse(text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out id))
            {
                if (id <= 0x800 && id <= DataRecorderDevice.IDRangeRecEnd)
                {
                    DataRecorderDevice.IDRangeRecStart = id;
                    valid = true;
                }
            }

            tbIDStartRec.Background = valid ? Brushes.White : Brushes.Salmon;
        }

        /// <summary>
        /// The recording-range end must be at most 0x800 and not below the stored IDRangeRecStart.
        /// Rejected text leaves the device unchanged and turns the box salmon.
        /// </summary>
        private void OnIDEndRecChanged(object sender, TextChangedEventArgs e)
        {
            UInt32 id = 0;
            bool valid = false;
            string text = tbIDEndRec.Text;
            //remove 0x if it is there
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);

            if (UInt32.TryParse(text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out id))
            {
                if (id <= 0x800 && id >= DataRecorderDevice.IDRangeRecStart)
                {
                    DataRecorderDevice.IDRangeRecEnd = id;
                    valid = true;
                }
            }

            tbIDEndRec.Background = valid ? Brushes.White : Brushes.Salmon;
        }
    }
}
