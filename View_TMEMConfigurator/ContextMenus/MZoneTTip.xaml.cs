/*
 * Builds a tooltip panel for one zone, showing its name, width and placement and the trigger and
 * statistics settings attached to it in the control's TISF settings. The attachment list is
 * fetched once and drives both the assigned checkbox and the attachment rows. A zone on a valid
 * lane is shown by its lane, position and range; any other zone is shown by its first point and
 * node count. When a master view is given, attachments are grouped by sensor, and each valid
 * sensor gets a traffic-angle row ahead of its attachment tooltips. As a sub control, the
 * placement, width and attachment panels are hidden.
 */
using SmartFrame.App.Forms;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for MZoneTTip.xaml
    /// </summary>
    public partial class MZoneTTip : UserControl
    {
        public MZoneTTip(ZoneSettings zs, MDXTMEMControl TMEMControl, View_TMEMConfigurator master, bool IsSubControl)
        {
            InitializeComponent();

            TISFSettings tisf = TMEMControl.Settings.TISF;
            List<object> attachments = zs.getAttachments(tisf);

            // The box is checked when getAttachments returned any item at all, whatever its type.
            cbAssigned.IsChecked = attachments.Count > 0;
            lbName.Content = zs.ToString();
            // The HMI name box is shown only when it differs from the zone's default string, so
            // the same name never appears twice.
            if (zs.HMIName != zs.ToString())
                txtName.Text = zs.HMIName;
            else txtName.Visibility = Visibility.Hidden;

            // The displayed width comes from getWidth with the TISF settings, not from the Width
            // field. That field is tested separately to decide whether lbWidthSource is shown.
            txtWidth.Text = SmartFrame.Util.HMIUnitConverter.distanceShortConverter.ConvertToString(zs.getWidth(tisf));

            if (!IsSubControl)
            {
                if (tisf.validLaneKey(zs.Lane))
                {
                    FreeStyle.Visibility = Visibility.Hidden;
                    ParentLane.Text = tisf.Lanes[zs.Lane].ToString();
                    Position.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.Position);
                    // RangeAhead is shown negated, so a range ahead of 5 appears as -5 in the
                    // short distance unit.
                    Range.Text = SmartFrame.Util.HMIUnitConverter.distanceShortConverter.ConvertToString(-zs.RangeAhead);
                    if (zs.Width == 0)
                        lbWidthSource.Visibility = Visibility.Visible;
                }
                else
                {
                    // A zone without a valid lane must have at least one point, since the first
                    // point is read unconditionally.
                    txtX.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].X);
                    txtY.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].Y);
                    // The node count excludes the first point. For example, 3 points show 2 with
                    // the plural label, and 2 points show 1 with the singular label.
                    NbNodes.Text = (zs.PointList.Count - 1).ToString();
                    txtNodes.Content = zs.PointList.Count > 2 ? SmartFrame.WPF.Controls.Properties.Resources.str_Nodes : SmartFrame.WPF.Controls.Properties.Resources.str_Node;

                    ParentLane.Visibility = Visibility.Hidden;
                    spAt.Visibility = Visibility.Hidden;
                }

                // lbUnits takes the unit of the distance converter and lbWidthUnits that of the
                // short distance converter, matching the converters used for the values above.
                lbUnits.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;
                lbWidthUnits.Content = HMIUnitConverter.distanceShortConverter.UnitText;

                if (master != null)
                {
                    // Groups attachments by sensor key. The same settings object under one sensor
                    // is added only once, while non-trigger, non-statistics items are dropped.
                    Dictionary<int, List<object>> _attachedSensors = new Dictionary<int, List<object>>();
                    //Order by Sensor
                    foreach (object o in attachments)
                    {
                        if (o is TriggerSettings)
                        {
                            TriggerSettings ts = o as TriggerSettings;
                            if (!_attachedSensors.ContainsKey(ts.Sensor))
                                _attachedSensors[ts.Sensor] = new List<object>() { ts };
                            else if (!_attachedSensors[ts.Sensor].Contains(ts))
                                _attachedSensors[ts.Sensor].Add(ts);
                        }
                        else if (o is StatisticsSettings)
                        {
                            StatisticsSettings stats = o as StatisticsSettings;

                            if (!_attachedSensors.ContainsKey(stats.Sensor))
                                _attachedSensors[stats.Sensor] = new List<object>() { stats };
                            else if (!_attachedSensors[stats.Sensor].Contains(stats))
                                _attachedSensors[stats.Sensor].Add(stats);
                        }
                    }

                    foreach (int sensorKey in _attachedSensors.Keys)
                    {
                        // A traffic-angle row is added only for sensor keys the TISF settings
                        // accept. Attachments of other keys are still listed.
                        if (tisf.validSensorKey(sensorKey))
                            addTrafficAngle(zs, tisf.Sensors[sensorKey], master);
                        foreach (object o in _attachedSensors[sensorKey])
                        {
                            if (o is TriggerSettings)
                                Attachments.Children.Add(new TriggerTTip(o as TriggerSettings, zs, TMEMControl, true));

                            if (o is StatisticsSettings)
                                Attachments.Children.Add(new StatisticsTTip(o as StatisticsSettings, zs, TMEMControl, true));
                        }
                    }
                }
                else
                {
                    // Without a master, attachments are listed in their original order, with no
                    // grouping, deduplication or angle rows.
                    foreach (object o in attachments)
                    {
                        if (o is TriggerSettings)
                            Attachments.Children.Add(new TriggerTTip(o as TriggerSettings, zs, TMEMControl, true));

                        if (o is StatisticsSettings)
                            Attachments.Children.Add(new StatisticsTTip(o as StatisticsSettings, zs, TMEMControl, true));
                    }            
                }
            }
            else
            {
                // The values set earlier in the constructor remain, but only the name rows and the
                // assigned checkbox stay visible.
                ZoneWidth.Visibility = Visibility.Hidden;
                ParentLane.Visibility = Visibility.Hidden;
                spAt.Visibility = Visibility.Hidden;
                FreeStyle.Visibility = Visibility.Hidden;
                Attachments.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// CheckTrafficAngle fills the angle by ref and returns a criticality. The angle is rounded
        /// to whole degrees with Math.Round's to-even rule, so 37.6 shows 38 and 36.5 shows 36.
        /// Criticalities 0, 1 and 2 pick a brush; any other value keeps the default foreground.
        /// </summary>
        private void addTrafficAngle(ZoneSettings zs, SensorSettings s, View_TMEMConfigurator master)
        {
            double angle = 0;
            int minimumTrafficAngleCriticality = master.CheckTrafficAngle(s, zs.Key, ref angle);

            EditFieldWithPrefix ef = new EditFieldWithPrefix();
            ef.Prefix.Content = string.Format("{0} - {1}", s.HMIName, Properties.Resources.str_Coverage_TrafficAngle);
            ef.Prefix.MaxWidth = 210;
            ef.Input.Text = ((int)System.Math.Round(angle)).ToString();
            ef.Input.MinWidth = 20;
            ef.Input.Width = 20;
            ef.Postfix.Content = "°";

            if (minimumTrafficAngleCriticality == 0)
                ef.Input.Foreground = EMCONSTS.TOOLTIP_BRUSH_CRUCIAL_0;
            else if (minimumTrafficAngleCriticality == 1)
                ef.Input.Foreground = EMCONSTS.TOOLTIP_BRUSH_CRUCIAL_1;
            else if (minimumTrafficAngleCriticality == 2)
                ef.Input.Foreground = EMCONSTS.TOOLTIP_BRUSH_CRUCIAL_2;

            Attachments.Children.Add(ef);
        }
    }
}
