/*
 * Shows a read-only summary of one zone as seen from one sensor, and keeps that summary current
 * while the zone changes. Init(IWTriggers) must run first, because the zone Init reads Page for
 * the add button, and tisf reads the lane table through Page. Init(zone, sensor) sets the report
 * interval, titles the window "sensor -> zone", fills the panel and subscribes to the zone's
 * PropertyChanged so fillZoneInfo reruns on each change. Deinit drops that subscription.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System;
using System.ComponentModel;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.Context
{
	/// <summary>
	/// Interaction logic for MZoneContextDialog.xaml
	/// </summary>
	public partial class MZoneContextDialog : Window
	{
		/// <summary>
		/// Zone currently displayed; Init and Deinit unsubscribe it first, so a dialog reused for
		/// another zone keeps only one handler.
		/// </summary>
		private ZoneSettings zone = null;

		private IWTriggers Page { get; set; }

		public MZoneContextDialog()
		{
			InitializeComponent();
		}

		public void Init(IWTriggers page)
		{
			Page = page;
			if (Page.forTriggers)
				StatisticsSensorParameter.Visibility = Visibility.Collapsed;
		}

		public void Init(ZoneSettings zs, SensorSettings s)
		{
			if (zone != null)
				zone.PropertyChanged -= Zone_PropertyChanged;
			// A missing zone or sensor closes the dialog instead of showing partial data.
			if (zs == null || s == null)
			{
				Close();
				return;
			}

			// The bounds are set before Value, which fixes the interval range at 0 to 3600.
			ReportInterval.Slider.Minimum = 0;
			ReportInterval.Slider.Maximum = 3600;
			ReportInterval.Min = 0;
			ReportInterval.Max = 3600;
			ReportInterval.Value = s.ReportInterval;

			Title = s.HMIName + " -> " + zs.HMIName;

			fillZoneInfo(zs);

			zone = zs;
			zone.PropertyChanged += Zone_PropertyChanged;
			AddBtn.Visibility = AddBtnSeparator.Visibility = Page.AddBtn.Visibility;
		}

		private void Zone_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (zone != null)
				fillZoneInfo(zone);
		}

		public void Deinit()
		{
			if (zone != null)
				zone.PropertyChanged -= Zone_PropertyChanged;
			zone = null;
		}

		private void fillZoneInfo(ZoneSettings zs)
		{
			ZoneInfo.Header = zs.HMIName;
			txtWidth.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(zs.getWidth(tisf));

			// A zone on a valid lane is shown by its lane, position and range; any other zone is
			// shown by its own point list.
			if (tisf.validLaneKey(zs.Lane))
			{
				FreeStyle.Visibility = Visibility.Collapsed;
				ParentLane.Visibility = Visibility.Visible;
				spAt.Visibility = Visibility.Visible;

				ParentLane.Text = tisf.Lanes[zs.Lane].ToString();
				Position.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.Position);
				// RangeAhead is shown negated, so a RangeAhead of 5 displays as -5 in
				// short-distance units.
				Range.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(-zs.RangeAhead);
				// The width source note appears only when the zone has no width of its own (Width
				// is 0).
				lbWidthSource.Visibility = zs.Width == 0 ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				ParentLane.Visibility = spAt.Visibility = lbWidthSource.Visibility = Visibility.Collapsed;

				FreeStyle.Visibility = Visibility.Visible;

				// Free-style zones need at least one point. The first point gives the X/Y anchor
				// and the rest count as nodes, so 3 points show "2" with the plural label and 2
				// points show "1" with the singular.
				txtX.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].X);
				txtY.Text = HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].Y);
				NbNodes.Text = (zs.PointList.Count - 1).ToString();
				txtNodes.Content = zs.PointList.Count > 2 ? SmartFrame.WPF.Controls.Properties.Resources.str_Nodes : SmartFrame.WPF.Controls.Properties.Resources.str_Node;
			}

			lbUnits.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText;

			lbWidthUnits.Content = HMIUnitConverter.distanceShortConverter.UnitText;

			this.InvalidateVisual();
		}

		#region Properties

		private View_TMEMConfigurator Master { get { return Page.Master; } }

		private MDXTMEMControl TMEMControl { get { return Page.TMEMControl; } }

		private TISFSettings tisf { get { return Page.TMEMControl.Settings.TISF; } }

		#endregion
	}
}
