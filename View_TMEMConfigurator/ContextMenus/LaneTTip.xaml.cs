/*
 * Builds a lane tooltip from the lane's settings: its name, a direction tag, and a toggle that is
 * set when the lane has no cars. As a full tooltip it adds the computed length, the width, the
 * node count and a nested zone tooltip for each zone on the lane. As a sub-control it collapses
 * those parts and the direction.
 */
using SmartFrame.App.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for LaneTTip.xaml
    /// </summary>
    public partial class LaneTTip : UserControl
    {
        public LaneTTip(LaneSettings ls, List<MeasureZoneSettings> mList, MDXTMEMControl TMEMControl, bool IsSubControl)
        {
            InitializeComponent();

            lbName.Content = ls.ToString();
            tbDirection.Tag = IWLanesZones.getTagOfDirectionType(ls.TrafficDirectionType);
            tbTrafficType.IsChecked = ls.TrafficType == LaneSettings.LaneTrafficType.NoCars;

            // The HMI name is shown only when it differs from the lane's default text; Hidden
            // keeps its layout space.
            if (ls.ToString() != ls.HMIName)
                txtName.Text = ls.HMIName;
            else
                txtName.Visibility = Visibility.Hidden;

            if (!IsSubControl)
            {
                // Length comes from the renderer's calculated lane and falls back to the unknown
                // text when no calculated lane exists.
                CalculatedLane l = TMEMControl.lanesRenderer.getCalculatedLane(ls);
                txtLength.Text = l != null ? HMIUnitConverter.distanceConverter.ConvertToString(l.getLength()) : SmartFrame.WPF.Controls.Properties.Resources.str_unknown;
                lbUnits.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;

                txtWidth.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(ls.Width);

                txtNbPoints.Text = ls.Nodes.Count.ToString();

                // Zones are matched to this lane by key, in the order the zone dictionary yields
                // them.
                foreach (ZoneSettings z in TMEMControl.Settings.TISF.Zones.Values)
                {
                    if (z.Lane == ls.Key)
                        spMLine.Children.Add(new MZoneTTip(z, TMEMControl, null, true));
                }
            }
            else
            {
                gData.Visibility = Visibility.Collapsed;
                tbDirection.Visibility = Visibility.Collapsed;
                spMLine.Visibility = Visibility.Collapsed;
            }
        }
    }
}
