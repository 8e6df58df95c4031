/*
 * Builds a tooltip for a trigger from its settings and the sensor data of an MDXTMEMControl. The
 * private constructor fills the parts common to every trigger: the name, the connected objects,
 * the sensor name, the relay text, and the units and colour. The public constructors chain to it
 * and then add the position and range fields, either for a zone or for a measure zone with its
 * lane. When IsSubControl is true, the lane, range and position sections are collapsed so the
 * tooltip can be nested inside another, and the public constructors skip filling them.
 */
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaktionslogik für TriggerTTip.xaml
    /// </summary>
    public partial class TriggerTTip : UserControl
    {
        private TriggerTTip(TriggerSettings ts, MDXTMEMControl TMEMControl, bool IsSubControl)
        {
            InitializeComponent();

            lbName.Content = ts.ToString();

            // This may be null when there is no sensor data for the trigger's sensor; the zone
            // argument below then becomes int.MinValue.
            SensorCompleteData zonedData = TMEMControl.getSensorData(ts.Sensor);

            txtName.Text = View_TMEMConfigurator.ConnectedObjects(TMEMControl.Settings.TISF,  ts.Sensor, ts.Lane, ts.MeasLine, zonedData != null ? zonedData.getSensorZone(ts.MeasLine) : int.MinValue);
            // Sensor details are read only for a valid sensor key; otherwise the sensor and relay
            // lines are collapsed, and Sensors is not indexed.
            if (TMEMControl.Settings.TISF.validSensorKey(ts.Sensor))
            {
                SensorSettings ss = TMEMControl.Settings.TISF.Sensors[ts.Sensor];
                lbSensorName.Content = ss.ToString();

                if (ss.ToString() == ss.HMIName)
                    txtSensorName.Visibility = Visibility.Collapsed;
                else
                    txtSensorName.Text = ss.HMIName;

                // Relay outputs are zero-based and -1 means unassigned: sensor 2 with
                // AssignedToRelay 0 gives "S2O1", and with -1 gives "S2noO".
                txtRelay.Text = "S" + ts.Sensor.ToString() + (ts.TriggerPointSettings.AssignedToRelay == -1 ? "noO" : "O" + (ts.TriggerPointSettings.AssignedToRelay + 1).ToString());
            }
            else
            {
                lbSensorName.Visibility = Visibility.Collapsed;
                txtSensorName.Visibility = Visibility.Collapsed;
                txtRelay.Visibility = Visibility.Collapsed;
            }


            if (!IsSubControl)
            {
                lbUnits.Content = HMIUnitConverter.distanceConverter.UnitText;
                // The statistics colour is a System.Drawing colour; FromRgb rebuilds it for WPF
                // from R, G and B only, so the brush is fully opaque.
                System.Drawing.Color c = TMEMControl.Settings.MLineColorStatistics;
                lbName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B));
            }
            else
            {
                gLane.Visibility = Visibility.Collapsed;
                spAB.Visibility = Visibility.Collapsed;
                spAt.Visibility = Visibility.Collapsed;
                lbSensorName.Visibility = Visibility.Collapsed;
                txtSensorName.Visibility = Visibility.Collapsed;
            }

        }

        public TriggerTTip(TriggerSettings s, ZoneSettings zs, MDXTMEMControl TMEMControl, bool IsSubControl) : this(s, TMEMControl, IsSubControl)
        {
            if (!IsSubControl)
            {
                gLane.Children.Add(new MZoneTTip(zs, TMEMControl, null, true));
                // With a valid lane the zone is shown relative to its lane: At is the zone
                // position, Ahead is the negated RangeAhead and Behind is zero, so a RangeAhead of
                // 5 shows as -5 and 0.
                if (TMEMControl.Settings.TISF.validLaneKey(zs.Lane))
                {
                    gLane.Children.Add(new LaneTTip(TMEMControl.Settings.TISF.Lanes[zs.Lane], null, TMEMControl, true));
                    txtAt.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.Position);
                    txtAhead.Text = HMIUnitConverter.distanceConverter.ConvertToString(-zs.RangeAhead);
                    txtBehind.Text = HMIUnitConverter.distanceConverter.ConvertToString(0);
                }
                else
                {
                    // Without a valid lane, At shows the resource text, and Ahead and Behind come
                    // from the X and Y of the first point, so PointList must hold at least one
                    // point here.
                    txtAt.Text = Properties.Resources.str_Position;
                    txtAhead.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].X);
                    txtBehind.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].Y);
                } 
            }
        }

        public TriggerTTip(TriggerSettings s, MeasureZoneSettings mzs, LaneSettings ls, MDXTMEMControl TMEMControl, bool IsSubControl) : this(s, TMEMControl, IsSubControl)
        {
            if (!IsSubControl)
            {
                gLane.Children.Add(new LaneTTip(ls, null, TMEMControl, true));
                // For a measure zone the position comes from the zone, but the ranges come from
                // the trigger itself, unlike in the zone overload.
                txtAt.Text = HMIUnitConverter.distanceConverter.ConvertToString(mzs.Position);
                txtAhead.Text = HMIUnitConverter.distanceConverter.ConvertToString(s.RangeAhead);
                txtBehind.Text = HMIUnitConverter.distanceConverter.ConvertToString(s.RangeBehind);
            }
        }
    }
}
