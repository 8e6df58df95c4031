/*
 * Builds a WPF tooltip for a statistics measurement line. It shows the line's name, its connected
 * objects and its sensor, and for top-level use it adds the distance unit, a name colour taken
 * from settings, nested lane or zone tooltips, and position and range values. Both public
 * constructors chain to the private one, which fills the parts they share. When IsSubControl is
 * true, the lane grid, the position panels and the sensor labels are hidden so the tooltip can sit
 * inside another tooltip.
 */
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public partial class StatisticsTTip : UserControl
    {
        /// <summary>
        /// Fills the labels common to both public overloads; they then add their own lane, zone and
        /// distance content afterwards.
        /// </summary>
        private StatisticsTTip(StatisticsSettings s, MDXTMEMControl TMEMControl, bool IsSubControl)
        {
            InitializeComponent();
            lbName.Content = s.ToString();
            SensorCompleteData scd = TMEMControl.getSensorData(s.Sensor);
            // When no sensor data is found, int.MinValue is passed as the zone instead of a real
            // zone number.
            int zone = scd != null ? scd.getSensorZone(s.MeasLine) : int.MinValue;
            txtName.Text = View_TMEMConfigurator.ConnectedObjects(TMEMControl.Settings.TISF, s.Sensor, s.Lane, s.MeasLine, zone);

            // Sensor labels are only filled for a valid sensor key; otherwise both are hidden.
            if (TMEMControl.Settings.TISF.validSensorKey(s.Sensor))
            {
                SensorSettings ss = TMEMControl.Settings.TISF.Sensors[s.Sensor];
                lbSensorName.Content = ss.ToString();
                // The HMI name line is hidden when it matches the displayed sensor name, so the
                // same text is not shown twice.
                if (ss.ToString() == ss.HMIName)
                {
                    txtSensorName.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtSensorName.Text = ss.HMIName;
                }
            }
            else
            {
                lbSensorName.Visibility = Visibility.Collapsed;
                txtSensorName.Visibility = Visibility.Collapsed;
            }

            if (!IsSubControl)
            {
                lbUnits.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;
                System.Drawing.Color c = TMEMControl.Settings.MLineColorStatistics;
                // FromRgb builds an opaque colour, so any alpha in the configured System.Drawing
                // colour is dropped.
                lbName.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B));
            }
            else
            {
                gLane.Visibility = Visibility.Collapsed;
                spAB.Visibility = Visibility.Collapsed;
                spAt.Visibility = Visibility.Collapsed;
                lbSensorName.Visibility = Visibility.Collapsed;
                txtSensorName.Visibility = Visibility.Collapsed;
                lblSensorHMIName.Visibility = Visibility.Collapsed;
            }
        }

        public StatisticsTTip(StatisticsSettings s, ZoneSettings zs, MDXTMEMControl TMEMControl, bool IsSubControl)
            : this(s, TMEMControl, IsSubControl)
        {
            if (IsSubControl == false)
            {
                // The zone tooltip is always added; a lane tooltip follows only if the zone's lane
                // key is valid.
                gLane.Children.Add(new MZoneTTip(zs, TMEMControl, null, true));
                if(TMEMControl.Settings.TISF.validLaneKey(zs.Lane))
                {
                    gLane.Children.Add(new LaneTTip(TMEMControl.Settings.TISF.Lanes[zs.Lane], null, TMEMControl, true));
                    txtAt.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(zs.Position);
                    // Range ahead is shown negated and range behind fixed at zero, so a RangeAhead
                    // of 50 displays as -50 in the converter's unit.
                    txtAhead.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(-zs.RangeAhead);
                    txtBehind.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(0.0);
                }
                else
                {
                    // Without a valid lane, the first point's X and Y fill the ahead and behind
                    // fields, so PointList needs at least one entry.
                    txtAt.Text = Properties.Resources.str_Position;
                    txtAhead.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(zs.PointList[0].X);
                    txtBehind.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(zs.PointList[0].Y);
                }
            }
        }

        public StatisticsTTip(StatisticsSettings s, MeasureZoneSettings mzs, LaneSettings ls, MDXTMEMControl TMEMControl, bool IsSubControl)
            : this(s, TMEMControl, IsSubControl)
        {
            if (IsSubControl == false)
            {
                gLane.Children.Add(new LaneTTip(ls, null, TMEMControl, true));
                txtAt.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(mzs.Position);
                txtAhead.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(-mzs.RangeAhead);
                txtBehind.Text = ((System.ComponentModel.TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(mzs.RangeBehind);
            }
        }
    }
}
