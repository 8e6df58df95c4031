/*
 * Shows a status popup for one TMIB, selected by Key. It lists the TMIB's header, network
 * addresses, serial number, RTC and data-flow state, plus sensor rows of which updateAttachment
 * fills at most four. The constructor copies the network values from TMIBSettings, builds the
 * sensor grid and runs the three update methods. When a status proxy exists, it also adds one
 * relay matrix per TS2_SDLC entry. Later changes arrive through the Master's
 * SensorStatusProxy.Execute event. updateAttachment subscribes to it when the attached count
 * changes to nonzero and unsubscribes when the count drops to zero. The sensors dictionary is the
 * shared state that maps sensor keys to row slots.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public partial class TMIBPopup : UserControl
    {
        /// <summary>
        /// Owning view; every settings lookup and every status proxy call goes through it.
        /// </summary>
        private View_TMEMConfigurator Master;
        /// <summary>
        /// Key of this TMIB, both in Master.settings.TISF.TMIBs and for
        /// SensorStatusProxy.getTMIBStatus.
        /// </summary>
        private int Key;

        internal uint SerialNo;

        /// <summary>
        /// Name boxes, one per sensor slot. The array index matches sDFSC and the values stored in
        /// sensors. A slot stays hidden until updateAttachment assigns a sensor to it.
        /// </summary>
        private TextBox[] sName = new TextBox[]{ new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 }, new TextBox() { IsEnabled = false, Visibility = Visibility.Hidden, MaxWidth = 120 } };
        private DataFlowStateControl[] sDFSC = new DataFlowStateControl[]{ new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden }, new DataFlowStateControl() { Margin = new Thickness(10, 1, 0, 1), Visibility = Visibility.Hidden } };

        /// <summary>
        /// Maps a sensor key to its slot index in sName and sDFSC; updateAttachment only ever
        /// assigns slots 0 to 3.
        /// </summary>
        Dictionary<int, int> sensors = new Dictionary<int, int>();

        /// <summary>
        /// Sentinel meaning "no RTC known"; getRTCString and updatePopUp compare against it.
        /// </summary>
        internal static DateTime undefinedRTC = DateTimeUtil.UTCStart.ToLocalTime();

        /// <summary>
        /// Returns an empty string for the sentinel. A year before 2000 is shown as whole seconds
        /// since the sentinel, so a value 90 seconds after undefinedRTC in such a year gives "90".
        /// Any other value is shown as a formatted date and time.
        /// </summary>
        internal static string getRTCString(DateTime d)
        {
            if (undefinedRTC.Equals(d))
            {
                return string.Empty;
            }

            if (d.Year < 2000)
            {
                return (d - undefinedRTC).TotalSeconds.ToString("F0");
            }

            return d.ToString("yyyy.MM.dd HH:mm");
        }

        /// <summary>
        /// Stays at the sentinel until assigned or reset by resetRTC, and while it does,
        /// updatePopUp hides the RTC row.
        /// </summary>
        internal DateTime RTC = undefinedRTC;

        /// <summary>
        /// The network strings are filled once in the constructor and copied to their text boxes by
        /// updatePopUp.
        /// </summary>
        internal string IP = "";
        internal string SDLCIP = "";
        internal string SDLCComHubIP = "";
        internal string SDLCSubnet = "";
        internal string SDLCGateway = "";

        /// <summary>
        /// Set to Environment.TickCount each time updateTMIBState passes its
        /// ThreadUtils.TimeoutOccured check with 300.
        /// </summary>
        private int lastCheck = int.MinValue;


        public TMIBPopup(TMIBSettings ts, MDXTMEMControl TMEMControl)
        {
            // Master must be set before any update call, because each of them reads settings and
            // the proxy through it.
            Master = TMEMControl.owningForm.Master;
            Key = ts.Key;

            this.InitializeComponent();

            // Sensor rows go into grid rows 10 to 17, with the name in column 1 and the state
            // indicator in column 2.
            for (int i = 0; i < 8; i++)
            {
                SensorList.Children.Add(sName[i]);
                SensorList.Children.Add(sDFSC[i]);
                Grid.SetColumn(sName[i], 1);
                Grid.SetColumnSpan(sName[i], 1);
                Grid.SetColumn(sDFSC[i], 2);
                Grid.SetRow(sName[i], i + 10);
                Grid.SetRow(sDFSC[i], i + 10);
            }

            noAttachment.Content = Properties.Resources.TMIBTTip_AttachedSensors + " " + SmartFrame.WPF.Controls.Properties.Resources.str_none;

            IP = string.Format("{0}/{1}", ts.NetworkAddress.AsIPAddress, ts.Path);
            SDLCIP = ts.SDLCNetworkSDLCIP.ToString();
            SDLCComHubIP = ts.SDLCNetworkComHubIP.ToString();
            SDLCSubnet = ts.SubnetMaskSDLC.ToString();
            SDLCGateway = ts.GatewaySDLC.ToString();
            SerialNo = ts.SerialNumberAsUint;

            // Mirror transform shared by every relay field; with its origin set to the centre,
            // each field flips in place.
            ScaleTransform st = new ScaleTransform();
            st.ScaleY = 1;
            st.ScaleX = -1;

            // updateAttachment runs first so that updateState and updateTMIBState find the sensors
            // dictionary already filled.
            updateAttachment();
            updateState();
            updateTMIBState();
            this.InvalidateVisual();


            // With no TMIB status there are no relay matrices, and the TS2 group keeps its XAML
            // visibility.
            var Proxy = Master.SensorStatusProxy.getTMIBStatus(Key);

            if (Proxy != null)
            {
                System.Drawing.Color BlendBrushColor = System.Drawing.Color.LightGoldenrodYellow;
                System.Drawing.Color RelayBrushColor = System.Drawing.Color.Orange;
                System.Drawing.Color RelayOffBrushColor = System.Drawing.Color.DarkGray;
                System.Drawing.Color GridBrushColor = System.Drawing.Color.Gray;

                // Each theme brush, when present as a SolidColorBrush, replaces the default colour
                // and is converted to System.Drawing.Color, the type the RelayMatrix brush
                // properties take.
                if (Resources["RALBETO_CorpID_Orange_1"] is SolidColorBrush MyBrush)
                {
                    BlendBrushColor = System.Drawing.Color.FromArgb(MyBrush.Color.A, MyBrush.Color.R, MyBrush.Color.G, MyBrush.Color.B);
                }
                if (Resources["RALBETO_CorpID_Orange"] is SolidColorBrush MyBrush1)
                {
                    RelayBrushColor = System.Drawing.Color.FromArgb(MyBrush1.Color.A, MyBrush1.Color.R, MyBrush1.Color.G, MyBrush1.Color.B);
                }
                if (Resources["RALBETO_CorpID_DarkGrey_2"] is SolidColorBrush MyBrush2)
                {
                    RelayOffBrushColor = System.Drawing.Color.FromArgb(MyBrush2.Color.A, MyBrush2.Color.R, MyBrush2.Color.G, MyBrush2.Color.B);
                }
                if (Resources["RALBETO_CorpID_DarkGrey_1"] is SolidColorBrush MyBrush3)
                {
                    GridBrushColor = System.Drawing.Color.FromArgb(MyBrush3.Color.A, MyBrush3.Color.R, MyBrush3.Color.G, MyBrush3.Color.B);
                }

                // One read-only 11-by-11-cell matrix per TS2_SDLC entry. Its position in
                // spTS2Items is the index the hover handler uses to compute loop numbers.
                foreach (var mat in Proxy.TS2_SDLC)
                {
                    RelayMatrix Matrix = new RelayMatrix()
                    {
                        ShowButtons = false,
                        ShowHeader = false,
                        YLabelVisibility = Visibility.Hidden,
                        XLabelVisibility = Visibility.Hidden,
                        CellHeigth = 11,
                        CellWidth = 11,
                        IsEditable = false,
                        CellStyle = CellStyles.Colored,
                        Margin = new Thickness(0, 0, 3, 0),
                        Matrix = mat,
                        BrushA = RelayBrushColor,
                        BrushB = BlendBrushColor,
                        BrushD = GridBrushColor,
                        BrushE = RelayOffBrushColor
                    };
                    Matrix.Hover += OnRelayMatrixHover;
                    Matrix.RelayField.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                    Matrix.RelayField.RenderTransform = st;
                    spTS2Items.Children.Add(Matrix);
                }
                grpTS2.Visibility = ts.NemaTS2Active ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes hover text for a relay matrix into grpTS2Text. Started shows the SDLC label. A
        /// cell shows its loop number, counted from the bottom-right cell of each 16-cell block,
        /// inside the BIU text. Any other action clears the text. For example, the second matrix
        /// (index 1) at row 2, column 1 gives 16 + 2 + 4 + 1 = loop 23, with BIU arguments 2 and 9.
        /// </summary>
        private void OnRelayMatrixHover(object source, HoverParameter args)
        {
            string toolTipText = "";
            TextBlock targetTB = grpTS2Text;
            int index = spTS2Items.Children.IndexOf(args.SourceMatrix);
            int offset = index * 16;

            if (args.Action == HoverParameter.HoverAction.Started)
            {
                toolTipText = Properties.Resources.str_SDLC;
            }
            if (args.Action == HoverParameter.HoverAction.Cell)
            {
                if (args.SourceCell?.DataContext is MappingWrapper Config)
                {
                    int row = Config.RowIndex;
                    int col = Config.ColumnIndex;
                    toolTipText = String.Format(Properties.Resources.str_TMIBPopup_Loop, offset + (3 - col) + (3 - row) * 4 + 1);
                    toolTipText = String.Format(Properties.Resources.TMIBPopup_BIU_ID, (index + 1), (index + 8), toolTipText);
                }
                else
                {
                    toolTipText = Properties.Resources.str_NotAvailable;
                }
            }

            // The text is queued to the text block's dispatcher, so the handler also works when
            // called off the UI thread.
            targetTB.Dispatcher.BeginInvoke(new Action(() =>
            {
                targetTB.Text = toolTipText;
            }));
        }

        /// <summary>
        /// Handles proxy events. DataFlowState changes queue a refresh of the sensor rows or of the
        /// TMIB state. Other property changes refresh sensor names and pass through
        /// HandleTMIBPropertyChanged. Remove resets that sensor's indicator to OK but leaves it in
        /// sensors.
        /// </summary>
        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The event arguments are cast through object; any other type gives null and the event
            // is ignored.
            SensorStatusProxy.Data args = (object)e as SensorStatusProxy.Data;
            if (args == null)
            {
                return;
            }

            switch (args.action)
            {
                case SensorStatusProxy.Action.Property:
                    if (args.propertyName != null && args.propertyName.Equals("DataFlowState"))
                    {
                        if (args.sensor != null)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                updateState();
                            }));
                        }
                        if (args.tmib != null)
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                updateTMIBState();
                            }));
                        }
                    }
                    else
                    {
                        // Only a sensor HMIName change that carries no TMIB refreshes the names
                        // here.
                        if (args.tmib == null && args.sensor != null && "HMIName".Equals(args.propertyName))
                        {
                            updateAttachment();
                        }
                        HandleTMIBPropertyChanged(args.tmib, args.propertyName);
                    }
                    break;
                case SensorStatusProxy.Action.Remove:
                    if (args.sensor != null)
                    {
                        if (sensors.ContainsKey(args.sensor.DeviceKey))
                        {
                            // Invoke blocks until the UI thread has reset the indicator.
                            dfState.Dispatcher.Invoke(new Action(() =>
                                {
                                    sDFSC[sensors[args.sensor.DeviceKey]].State = DataFlowStateControl.DataFlowControlStates.OK;
                                })
                            );
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Synchronises sensor slots with the TMIB's sensor list and returns early if the key is
        /// invalid. First it renames rows and collects stale keys, then it frees their slots, then
        /// it gives new sensors the lowest free slots. For example, with sensors {5:0, 7:1} and
        /// list [7, 9], key 5 is dropped, slot 0 is hidden, and 9 takes slot 0; the count stays 2,
        /// so the subscription is untouched.
        /// </summary>
        private void updateAttachment()
        {
            bool? needsUpdate = Master?.settings?.TISF.validTMIBKey(Key);
            if (!needsUpdate.GetValueOrDefault())
            {
                return;
            }

            var t = Master.settings.TISF.TMIBs[Key];

            List<int> keysToRemove = new List<int>();
            // The count before the changes, compared at the end to decide whether the event
            // subscription changes.
            int currentCount = sensors.Count;

            // Removal is deferred to a second loop because the dictionary cannot change while it
            // is being enumerated.
            foreach (var s in sensors.Keys)
            {
                if (!t.Sensors.Contains(s) ||
                    !Master.settings.TISF.validSensorKey(s))
                {
                    keysToRemove.Add(s);
                }

                if (Master.settings.TISF.validSensorKey(s) &&
                    t.Sensors.Contains(s))
                {
                    var set = Master.settings.TISF.Sensors[s];
                    if (set.HMIName != sName[sensors[s]].Text)
                    {
                        sName[sensors[s]].Text = set.HMIName;
                    }
                }
            }


            foreach (var entry in keysToRemove)
            {
                int index = sensors[entry];

                if (index >= 0 && index <= 3)
                {
                    sName[index].Visibility = Visibility.Hidden;
                    sDFSC[index].Visibility = Visibility.Hidden;
                }

                sensors.Remove(entry);
            }

            // Free slots are collected in ascending order, so new sensors fill the lowest indices
            // first.
            List<int> possibleIndices = new List<int> { };

            for (int i = 0; i < 4; i++)
            {
                if (!sensors.ContainsValue(i))
                {
                    possibleIndices.Add(i);
                }
            }

            foreach (var s in t.Sensors)
            {
                // Sensors beyond the free slots, or with invalid keys, are not shown.
                if (!sensors.ContainsKey(s) && Master.settings.TISF.validSensorKey(s) && possibleIndices.Count > 0)
                {
                    SensorSettings sensorSettings = Master.settings.TISF.Sensors[s];
                    int i = possibleIndices[0];
                    possibleIndices.RemoveAt(0);
                    sensors[s] = i;

                    sName[i].Text = sensorSettings.HMIName;
                    sName[i].MaxWidth = 100;
                    sName[i].Visibility = Visibility.Visible;
                    sDFSC[i].Visibility = Visibility.Visible;
                }
            }
            // Removing the handler before adding it keeps it subscribed exactly once, however
            // often the count changes.
            if (currentCount != sensors.Count)
            {
                if (sensors.Count == 0)
                {
                    noAttachment.Content = Properties.Resources.TMIBTTip_AttachedSensors + " " + SmartFrame.WPF.Controls.Properties.Resources.str_none;
                    Master.SensorStatusProxy.Execute -= SensorStatusProxy_Execute;
                }
                else
                {
                    noAttachment.Content = Properties.Resources.TMIBTTip_AttachedSensors;
                    Master.SensorStatusProxy.Execute -= SensorStatusProxy_Execute;
                    Master.SensorStatusProxy.Execute += SensorStatusProxy_Execute;
                }
            }
        }

        /// <summary>
        /// Refreshes the header, then sets each assigned slot's indicator from the proxy. A missing
        /// status shows OK.
        /// </summary>
        private void updateState()
        {
            updateHeader();

            foreach (int key in sensors.Keys)
            {
                if (sensors.ContainsKey(key))
                {
                    SensorStatusWrapper sensorWrapper = Master?.SensorStatusProxy?.getSensorStatus(key);
                    sDFSC[sensors[key]].State = sensorWrapper?.DataFlowState ?? DataFlowStateControl.DataFlowControlStates.OK;
                }
            }
        }


        /// <summary>
        /// After a reset, the next updatePopUp hides the RTC row.
        /// </summary>
        public void resetRTC()
        {
            RTC = undefinedRTC;
        }

        /// <summary>
        /// Throttled full refresh. When TimeoutOccured reports that 300 has elapsed since
        /// lastCheck, it resyncs sensors and header, stamps lastCheck, then sets the TMIB state and
        /// the popup text synchronously on the UI thread.
        /// </summary>
        public void updateTMIBState()
        {
            if (!ThreadUtils.TimeoutOccured(this.lastCheck, 300))
            {
                return;
            }

            updateAttachment();
            updateHeader();
            lastCheck = Environment.TickCount;

            var wrapper = Master.SensorStatusProxy.getTMIBStatus(Key);

            dfState.Dispatcher.Invoke(new Action(() =>
            {
                dfState.State = wrapper != null ? wrapper.DataFlowState : DataFlowStateControl.DataFlowControlStates.OK;
            }));

            txtRTC.Dispatcher.Invoke(updatePopUp);
        }

        /// <summary>
        /// The name line shows the settings' ToString only when it differs from HMIName, followed
        /// by a zero-padded client ID when nonzero. For example, ClientID 255 with equal strings
        /// shows " [0x000000FF]", and the line is hidden when both parts are empty.
        /// </summary>
        private void updateHeader()
        {
            bool? needsUpdate = Master?.settings?.TISF.validTMIBKey(Key);
            if (needsUpdate.GetValueOrDefault())
            {
                TMIBSettings set = Master.settings.TISF.TMIBs[Key];

                string name = set.ClientID != 0 ? $" [0x{set.ClientID:X08}]" : String.Empty;
                name = (set.ToString() != set.HMIName ? set.ToString() : String.Empty) + name;
                if (String.IsNullOrWhiteSpace(name))
                {
                    txtName.Visibility = Visibility.Hidden;
                }
                else
                {
                    txtName.Text = name;
                    txtName.Visibility = Visibility.Visible;
                }

                string version = String.Empty;
                if (String.IsNullOrWhiteSpace(version))
                {
                    lVersion.Visibility = Visibility.Hidden;
                }
                else
                {
                    txtVersion.Text = version;
                    lVersion.Visibility = Visibility.Visible;
                }
                txtVersion.Visibility = lVersion.Visibility;
            }
        }

        /// <summary>
        /// Copies the cached fields to the text boxes, with the serial in upper-case hex; for
        /// example, 48879 shows as "0xBEEF".
        /// </summary>
        private void updatePopUp()
        {
            if (undefinedRTC.Equals(RTC))
            {
                lRTC.Visibility = Visibility.Hidden;
                txtRTC.Visibility = Visibility.Hidden;
            }
            else
            {
                lRTC.Visibility = Visibility.Visible;
                txtRTC.Visibility = Visibility.Visible;
                txtRTC.Text = getRTCString(RTC);
            }
            txtSerial.Text = "0x" + SerialNo.ToString("X").ToUpper();
            txtIP.Text = IP;
            txtIPSDLC.Text = SDLCIP;
            txtIPForSDLC.Text = SDLCComHubIP;
            txtSubnetSDLC.Text = SDLCSubnet;
            txtGatewaySDLC.Text = SDLCGateway;
        }

        /// <summary>
        /// Ignores a null wrapper and any TMIB not found in the settings or stored as null. Only a
        /// "Sensors" change re-runs updateAttachment, whichever known TMIB raised it.
        /// </summary>
        void HandleTMIBPropertyChanged(TMIBStatusWrapper tmibWrapper, string propertyName)
        {
            if (tmibWrapper == null ||
                !Master.settings.TISF.TMIBs.ContainsKey(tmibWrapper.DeviceKey))
            {
                return;
            }

            var TMIB = Master.settings.TISF.TMIBs[tmibWrapper.DeviceKey];

            if (TMIB == null)
            {
                return;
            }
            if ("Sensors".Equals(propertyName))
            {
                updateAttachment();
            }
        }
    }
}
