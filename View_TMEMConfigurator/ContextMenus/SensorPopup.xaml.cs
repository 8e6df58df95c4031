/*
 * Builds a popup for one sensor showing its display name, bus channel and data-flow state, plus a
 * read-only relay matrix when a status record exists for the sensor. The constructor subscribes to
 * the status proxy's Execute event and the TISF settings' PropertyChanged event. Their handlers
 * filter by the sensor's Key and push UI updates through the Dispatcher. Selecting or leaving the
 * dynTab tab turns this sensor's compass message output on or off. While that tab is selected, the
 * host wrapper's visibility changes do the same; OnAttached and OnDetached add and remove that
 * VisibleChanged subscription.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.WPF.Controls;
using SmartFrame.Util;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for SensorPopup.xaml
    /// </summary>
    public partial class SensorPopup : UserControl, WPF.Controls.IWPFControlForHost
    {
        /// <summary>
        /// Owning view; it supplies the status proxy, the settings, and the device proxy lookup
        /// used by every update method.
        /// </summary>
        private View_TMEMConfigurator Master;
        private SensorSettings sensor;
        
        public SensorPopup(View_TMEMConfigurator Master, SensorSettings s)
        {
            this.Master = Master;
            this.sensor = s;
            InitializeComponent();
            // Each label appends its unit in brackets: the angle converter's unit text for pitch
            // and roll, and the degC data unit string for temperature.
            lblSensorPitch.Content = Properties.Resources.lblSensorPopup_Pitch + " [" + HMIUnitConverter.angleConverterDeg.UnitText + "]";
            lblSensorRoll.Content = Properties.Resources.lblSensorPopup_Roll + " [" + HMIUnitConverter.angleConverterDeg.UnitText + "]";
            lblSensorTemp.Content = Properties.Resources.lblSensorPopup_Temp + " [" + CANSpecHelper.DataUnitToString(DataUnit._degC) + "]";
            // The proxy and settings events are shared across sensors, so both handlers first
            // check that the event concerns this popup's sensor Key.
            Master.SensorStatusProxy.Execute += SensorStatusProxy_Execute;
            Master.settings.TISF.PropertyChanged += PropertyChanged;
            SensorStatusWrapper sw = Master.SensorStatusProxy.getSensorStatus(s.Key);
            // Without a status record no matrix is built, so grpRelays keeps its XAML content.
            if (sw != null)
            {
                // Fallback colors are used when a resource is missing or is not a SolidColorBrush.
                // Otherwise each WPF brush color is copied channel by channel into a
                // System.Drawing.Color.
                System.Drawing.Color ColorA = System.Drawing.Color.LightGoldenrodYellow;
                System.Drawing.Color ColorB = System.Drawing.Color.Orange;
                System.Drawing.Color ColorD = System.Drawing.Color.DarkGray;
                System.Drawing.Color ColorE = System.Drawing.Color.Gray;
                if (Resources["SMS_CorpID_Orange_1"] is SolidColorBrush sbr1)
                    ColorA = System.Drawing.Color.FromArgb(sbr1.Color.A, sbr1.Color.R, sbr1.Color.G, sbr1.Color.B);
                if (Resources["SMS_CorpID_Orange"] is SolidColorBrush sbr2)
                    ColorB = System.Drawing.Color.FromArgb(sbr2.Color.A, sbr2.Color.R, sbr2.Color.G, sbr2.Color.B);
                if ((SolidColorBrush)Resources["SMS_CorpID_DarkGrey_1"] is SolidColorBrush sbr3)
                    ColorD = System.Drawing.Color.FromArgb(sbr3.Color.A, sbr3.Color.R, sbr3.Color.G, sbr3.Color.B);
                if (Resources["SMS_CorpID_DarkGrey_2"] is SolidColorBrush sbr4)
                    ColorE = System.Drawing.Color.FromArgb(sbr4.Color.A, sbr4.Color.R, sbr4.Color.G, sbr4.Color.B);

                // Read-only matrix with no buttons, header or axis labels and 10 by 10 cells,
                // bound directly to the sensor's relay data. BrushA gets ColorB and BrushB gets
                // ColorA.
                WPF.Controls.RelayMatrix relayMatrix = new WPF.Controls.RelayMatrix()
                {
                    ShowButtons = false,
                    ShowHeader = false,
                    Rows = sw.SensorRelays.Rows,
                    Columns = sw.SensorRelays.Columns,
                    YLabelVisibility = Visibility.Collapsed,
                    XLabelVisibility = Visibility.Collapsed,
                    LabelXString = string.Empty,
                    LabelYString = Properties.Resources.str_Output,
                    ShowCombinedHoverText = true,
                    CellHeigth = 10,
                    CellWidth = 10,
                    IsEditable = false,
                    CellStyle = WPF.Controls.CellStyles.Colored,
                    Margin = new Thickness(0, 0, 0, 0),
                    Matrix = sw.SensorRelays,
                    AlternatingCount = 4,
                    BrushA = ColorB,
                    BrushB = ColorA,
                    BrushD = ColorD,
                    BrushE = ColorE
                };
                grpRelays.Content = relayMatrix;
                // Must follow the assignment to grpRelays.Content, because updateCellVisibility
                // reads the matrix back from there.
                updateCellVisibility();
            }

            updateName();
            updateState();
            this.UpdateConnection();
        }

        public void UpdateConnection()
        {
            // Shows the TISF bus number for this sensor; for example, bus 2 displays CH2.
            CHName.Text = "CH"+Master.settings.TISF.Bus(sensor).ToString();
        }

        /// <summary>
        /// Rows 1 to 3 across 16 columns are visible only when no device proxy exists for the
        /// sensor or DeviceProxyUtil.IsSMv2 returns true. Otherwise they collapse, and the group's
        /// MaxHeight drops from 200 to 46. Row 0 is never touched, and a null sensor looks up key
        /// -1. Any exception is swallowed, including when grpRelays holds no RelayMatrix or the
        /// matrix is smaller than 4 by 16.
        /// </summary>
        private void updateCellVisibility()
        {
            try
            {
                RelayMatrix relayMatrix = grpRelays.Content as RelayMatrix;
                var sensorProxy = Master.GetDeviceProxy(sensor?.Key ?? -1);
                bool enable = sensorProxy == null || DeviceProxyUtil.IsSMv2(sensorProxy);
                Visibility vis = enable ? Visibility.Visible : Visibility.Collapsed;
                for (int r = 1; r < 4; ++r)
                    for (int c = 0; c < 16; ++c)
                        relayMatrix.Matrix.Matrix[r][c].CellVisible = vis;
                grpRelays.MaxHeight = enable ? 200 : 46;
            }
            catch { }
        }

        /// <summary>
        /// HMIName changes are queued asynchronously. UnitType changes use Invoke, so the raising
        /// thread waits until the cell visibility has been recomputed.
        /// </summary>
        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is SensorSettings s && s.Key == this.sensor.Key)
            {
                if (e.PropertyName.Equals("HMIName"))
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        updateName();
                    }));
                }
                if (e.PropertyName.Equals("UnitType"))
                {
                    this.Dispatcher.Invoke(new Action(()=> {
                        updateCellVisibility();
                    }));
                }
            }
        }

        /// <summary>
        /// The proxy sends its payload as a SensorStatusProxy.Data instance of MouseEventArgs. Any
        /// other args, a null sensor, or a different DeviceKey are ignored.
        /// </summary>
        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e is SensorStatusProxy.Data data && data.sensor != null && sensor.Key == data.sensor.DeviceKey)
            {
                switch (data.action)
                {
                    case SensorStatusProxy.Action.Add:
                        dfState.Dispatcher.BeginInvoke(new Action(() => {
                            updateState();
                        }));
                        break;
                    // Removal sets NOT_AVAILABLE directly instead of re-querying the proxy, and
                    // blocks the caller until the UI thread has applied it.
                    case SensorStatusProxy.Action.Remove:
                        dfState.Dispatcher.Invoke(new Action(() => {
                            dfState.State = DataFlowStateControl.DataFlowControlStates.NOT_AVAILABLE;
                        }));
                        break;
                    // Only a DataFlowState property change triggers a refresh; a null or different
                    // property name is dropped.
                    case SensorStatusProxy.Action.Property:
                        if (data.propertyName != null && data.propertyName.Equals("DataFlowState"))
                        {
                            dfState.Dispatcher.BeginInvoke(new Action(() => {
                                updateState();
                            }));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Shows NOT_AVAILABLE when Master, its proxy, or a status record for the sensor's Key is
        /// missing.
        /// </summary>
        private void updateState()
        {
            SensorStatusWrapper sw = Master?.SensorStatusProxy?.getSensorStatus(sensor.Key);
            if (sw == null)
                this.dfState.State = DataFlowStateControl.DataFlowControlStates.NOT_AVAILABLE;
            else
                this.dfState.State = sw.DataFlowState;
        }

        private void updateName()
        {
            // The display name appears only when it differs from the sensor's ToString text, so a
            // default name isn't shown twice.
            if (sensor.ToString() != sensor.HMIName)
            {
                txtName.Text = sensor.HMIName;
                txtName.Visibility = Visibility.Visible;
            }
            else
                txtName.Visibility = Visibility.Collapsed;

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors, so events whose Source is not a
            // TabControl are ignored.
            if (!(e.Source is TabControl)) return;

            // Compass message output runs only while dynTab is the selected tab: leaving it
            // disables output, and selecting it enables output.
            if (e.RemovedItems.Count == 1 && e.RemovedItems[0] == dynTab)
            {
                Master.SensorStatusProxy.disableCompassMessageOutput(sensor);
            }

            if (e.AddedItems.Count == 1 && e.AddedItems[0] == dynTab)
            {
                Master.SensorStatusProxy.enableCompassMessageOutput(sensor);
            }
        }

        /// <summary>
        /// The VisibleChanged handler added here is removed in OnDetached, so the two calls must be
        /// paired for each wrapper.
        /// </summary>
        public void OnAttached(WPF.Controls.WPFHostControl wrapper)
        {
            wrapper.VisibleChanged += WPFHostControl_VisibleChanged;
        }

        public void OnDetached(WPF.Controls.WPFHostControl wrapper)
        {
            wrapper.VisibleChanged -= WPFHostControl_VisibleChanged;
        }

        private void WPFHostControl_VisibleChanged(object sender, EventArgs e)
        {
            // When dynTab is not selected, compass output is left to TabControl_SelectionChanged.
            if (!this.dynTab.IsSelected)
                return;

            // Hiding the host stops compass output and showing it again restarts it.
            if ((sender as WPF.Controls.WPFHostControl).Visible)
                Master.SensorStatusProxy.enableCompassMessageOutput(sensor);
            else
                Master.SensorStatusProxy.disableCompassMessageOutput(sensor);
        }
    }
}
