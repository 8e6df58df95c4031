using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using System.Drawing;
using System.Windows.Media;
using System.ComponentModel;

using SmartFrame.Util;
using SmartFrame.Basic;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.DebugRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.WPF.Controls;
using static SmartFrame.WPF.Controls.ResourcesHelper;
#region DiagnosticsOn
#if DIAGNOSTICS_ON
using System.Diagnostics;
using SmartFrame.Generic.SupportClasses;
using LaneSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;
#endif
#endregion


namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for TWSimulation.xaml
    /// </summary>
    public partial class TWSimulation : WizardPage
	{
		#region Members
		private View_TMEMConfigurator Master;
        private MDXTMEMControl TMEMControl;
        private SensorSelectProxy SensorSelectCtrl;
        private List<Boolean> orgSensorVisibility = new List<Boolean>();
        private Boolean UpdatingDialogFields = false;
		private Boolean inReinitSensors = false;
        #endregion
        #region Object page
        private static List<ItemData> classes = new List<ItemData>();
		private static UInt32 usedClasses = 0x00;
		public static BindingResourceConverter ClassIcons = new BindingResourceConverter();
		public class BindingResourceConverter : System.Windows.Data.IValueConverter
		{
			public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
			{
				String sValue = value as String;
				if (!String.IsNullOrEmpty(sValue))
				{
					try
					{
						return VectorGraphics.Get<DataTemplate>(sValue) ?? VectorGraphics.Get<DataTemplate>("Icon_Unknown") ?? System.Windows.Data.Binding.DoNothing;
					}
					catch { return System.Windows.Data.Binding.DoNothing; }
				}
				else
				{
					Int32 iClass = System.Convert.ToInt32(value);
					if (!CalcUtil.IsBitSet(TWSimulation.usedClasses, iClass))
					{
						return Convert("Icon_NotSupported", targetType, parameter, culture);
					}
					else
					{
						switch (iClass)
						{
							case (Int32)MinTISFConstants.ObjectClass.Unknown: return Convert("Icon_Unknown", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Pedestrian: return Convert("Icon_Pedestrian", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Bicycle: return Convert("Icon_Bicycle", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Motorbike: return Convert("Icon_Motorcycle", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Car: return Convert("Icon_Car", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.CarTrailer: return Convert("Icon_CarwithTrailer", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Van: return Convert("Icon_Van", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.SmallTruck: return Convert("Icon_SmallTruck", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.LargeTruck: return Convert("Icon_LargeTruck", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.LongTruck: return Convert("Icon_LongTruck", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.ArticTruck: return Convert("Icon_ArticTruck", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.Bus: return Convert("Icon_Bus", targetType, parameter, culture);
							case (Int32)MinTISFConstants.ObjectClass.SUV: return Convert("Icon_SUV", targetType, parameter, culture);
							default: return Convert("Icon_Unknown", targetType, parameter, culture);
						}
					}
				}
			}

			public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
			{ throw new NotSupportedException(); }
		}

		private void InitObjectPage()
        {
			NbLanes.Slider.SmallChange = NbLanes.Slider.LargeChange = 1;
            NbLanes.Slider.TickFrequency = 1;
            NbLanes.Slider.IsSnapToTickEnabled = true;
            NbLanes.TextConverter = new FloatTypeConverter0();			// Convert from and to string
            
			NbObjects.Slider.SmallChange = NbObjects.Slider.LargeChange = 1;
            NbObjects.Slider.TickFrequency = 1;
            NbObjects.Slider.IsSnapToTickEnabled = true;
            NbObjects.TextConverter = new FloatTypeConverter0();			// Convert from and to string

			initSpeedSlider(Speed0);
			initSpeedSlider(Speed1);
			initSpeedSlider(Speed2);
			initSpeedSlider(Speed3);
			initSpeedSlider(Speed4);
			initSpeedSlider(Speed5);
			initSpeedSlider(Speed6);
			initSpeedSlider(Speed7);
        }

        private void initSpeedSlider(SliderWithPrefix swp)
        {
            swp.Slider.TickFrequency = 10;
            swp.Slider.SmallChange = 5;
            swp.Slider.LargeChange = 30;
            swp.TextConverter = new FloatTypeConverter0();        // Convert from and to string
            swp.lblUnit.MinWidth = swp.lblUnit.Width = 0;
        }
        private void UpdateClassSelectors(SensorSettings sensor)
		{
			TWSimulation.usedClasses = 0x00;
			SensorObjectClassMapping mapping = null;
			ItemSetDescription<Int32> tods = TMEMControl.Settings.GetTargetObjectClassDescription();
			try
			{
				classes.Clear();
				if (sensor != null)
				{
					mapping = Master.settings.ClassManager.getMapping(sensor.Key);
					if (mapping == null)
					{
						Master.settings.InitUsedClasses(sensor.Key);
						mapping = Master.settings.ClassManager.getMapping(sensor.Key);
					}
				}
				else
					mapping = null;
				TWSimulation.usedClasses = (UInt32) (mapping != null ? mapping.UsedVirtualClasses : 0);

				for (Int32 iIdx = 1; iIdx < 16 ; iIdx++)
				{
					if (CalcUtil.IsBitSet(TWSimulation.usedClasses, iIdx))
						classes.Add(new ItemData { ID = Convert.ToUInt32(iIdx), Name = tods.ContainsKey(iIdx) ? tods[iIdx].Name : TMEMConfigurator.Properties.Resources.str_Unknown });
				}
				if (sensor != null)
				{
					foreach (UInt32 uClass in sensor.SimObjectClassPerLane)
					{
						Int32 iClass = Convert.ToInt32(uClass);
						if (!CalcUtil.IsBitSet(TWSimulation.usedClasses, iClass))	// every class encoded into sensor settings should be there
						{
							classes.Add(new ItemData { ID = uClass, Name = tods.ContainsKey(iClass) ? tods[iClass].Name : TMEMConfigurator.Properties.Resources.str_Unknown, Description = TMEMConfigurator.Properties.Resources.str_ClassNotSupported });
						}
					}
				}
			}
			catch {}
			finally
			{
				UseClass0.ItemsSource = UseClass1.ItemsSource = UseClass2.ItemsSource = UseClass3.ItemsSource = UseClass4.ItemsSource = UseClass5.ItemsSource = UseClass6.ItemsSource = UseClass7.ItemsSource = TWSimulation.classes;
				UseClass0.Items.Refresh();
				UseClass1.Items.Refresh();
				UseClass2.Items.Refresh();
				UseClass3.Items.Refresh();
				UseClass4.Items.Refresh();
				UseClass5.Items.Refresh();
				UseClass6.Items.Refresh();
				UseClass7.Items.Refresh();
			}
		}
		private void UpdateSensorData_ObjectPage(SensorCompleteData scd, IDeviceSWInfo SWInfo)
		{
			SensorSettings sensor = scd?.sensorSettings;
			if (sensor == null)
				return;

			this.NbLanes.Value = (Double) sensor.NbSimObjectLanes;
            this.NbObjects.Value = (Double) sensor.NbSimObjectPerLane;
            this.UpdateClassSelectors(sensor);
            this.UseClass0.SelectedValue = sensor.SimObjectClassPerLane[0];
            this.UseClass1.SelectedValue = sensor.SimObjectClassPerLane[1];
            this.UseClass2.SelectedValue = sensor.SimObjectClassPerLane[2];
            this.UseClass3.SelectedValue = sensor.SimObjectClassPerLane[3];
			this.UseClass4.SelectedValue = sensor.SimObjectClassPerLane[4];
			this.UseClass5.SelectedValue = sensor.SimObjectClassPerLane[5];
			this.UseClass6.SelectedValue = sensor.SimObjectClassPerLane[6];
			this.UseClass7.SelectedValue = sensor.SimObjectClassPerLane[7];
			this.Speed0.Value = (Double)sensor.SimObjectSpeedPerLane[0];
			this.Speed1.Value = (Double)sensor.SimObjectSpeedPerLane[1];
			this.Speed2.Value = (Double)sensor.SimObjectSpeedPerLane[2];
			this.Speed3.Value = (Double)sensor.SimObjectSpeedPerLane[3];
			this.Speed4.Value = (Double)sensor.SimObjectSpeedPerLane[4];
			this.Speed5.Value = (Double)sensor.SimObjectSpeedPerLane[5];
			this.Speed6.Value = (Double)sensor.SimObjectSpeedPerLane[6];
			this.Speed7.Value = (Double)sensor.SimObjectSpeedPerLane[7];

			List<TISF.LaneSettings> lanes = new List<TISF.LaneSettings>(scd.lanes);
			lanes.AddRange(scd.getAuxLanes(tisf, 8));
			this.Lane0.ToolTip = (0 < lanes.Count) ? lanes[0].HMIName : null;
			this.Lane1.ToolTip = (1 < lanes.Count) ? lanes[1].HMIName : null;
			this.Lane2.ToolTip = (2 < lanes.Count) ? lanes[2].HMIName : null;
			this.Lane3.ToolTip = (3 < lanes.Count) ? lanes[3].HMIName : null;
			this.Lane4.ToolTip = (4 < lanes.Count) ? lanes[4].HMIName : null;
			this.Lane5.ToolTip = (5 < lanes.Count) ? lanes[5].HMIName : null;
			this.Lane6.ToolTip = (6 < lanes.Count) ? lanes[6].HMIName : null;
			this.Lane7.ToolTip = (7 < lanes.Count) ? lanes[7].HMIName : null;
		}
        private void OnOff_Checked(Object sender, RoutedEventArgs e)
		{
            if (this.UpdatingDialogFields)
                return;
			SensorSettings sensor = this.selectedSensor;
            this.tisf.validSensorKey(sensor?.Key ?? -1);
		}
		private void NbLanes_ValueChanged(Object sender, RoutedEventArgs e)
		{
            if (this.UpdatingDialogFields)
                return;
            SensorSettings sensor = this.selectedSensor;
            if (!this.tisf.validSensorKey(sensor?.Key ?? -1))
                return;
            sensor.NbSimObjectLanes = Convert.ToUInt32(this.NbLanes.Value);
		}
		private void NbObjects_ValueChanged(Object sender, RoutedEventArgs e)
		{
            if (this.UpdatingDialogFields)
                return;
            SensorSettings sensor = this.selectedSensor;
			if (!this.tisf.validSensorKey(sensor?.Key ?? -1))
                return;
            sensor.NbSimObjectPerLane = Convert.ToUInt32(this.NbObjects.Value);
		}
        private void Speed_ValueChanged(Object sender, RoutedEventArgs e)
        {
            if (this.UpdatingDialogFields)
                return;
            SensorSettings sensor = this.selectedSensor;
            if (!this.tisf.validSensorKey(sensor?.Key ?? -1))
                return;
            Int32 iLane = -1;   
            if (Speed0 == sender) iLane = 0;
            else if (Speed1 == sender) iLane = 1;
            else if (Speed2 == sender) iLane = 2;
            else if (Speed3 == sender) iLane = 3;
			else if (Speed4 == sender) iLane = 4;
			else if (Speed5 == sender) iLane = 5;
			else if (Speed6 == sender) iLane = 6;
			else if (Speed7 == sender) iLane = 7;
			if (0 > iLane)
                return;
            sensor.SimObjectSpeedPerLane[iLane] = Convert.ToSingle((sender as SliderWithPrefix)?.Value ?? 0);
        }
		private void ClassSelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			SensorSettings sensor = this.selectedSensor;
			if (!this.tisf.validSensorKey(sensor?.Key ?? -1))
				return;
			Int32 iLane = -1;
			if (UseClass0 == sender) iLane = 0;
			else if (UseClass1 == sender) iLane = 1;
			else if (UseClass2 == sender) iLane = 2;
			else if (UseClass3 == sender) iLane = 3;
			else if (UseClass4 == sender) iLane = 4;
			else if (UseClass5 == sender) iLane = 5;
			else if (UseClass6 == sender) iLane = 6;
			else if (UseClass7 == sender) iLane = 7;
			if (0 > iLane)
				return;
			sensor.SimObjectClassPerLane[iLane] = Convert.ToUInt32((sender as System.Windows.Controls.ComboBox)?.SelectedValue ?? (Int32) SensorObjectClassMapping.virtualClasses.eUnknown);
		}
		#endregion
		#region RCubeSim
		private void InitRCubePage()
		{
			this.XPosition.lblPrefix.Width = this.Border1.lblPrefix.Width = this.Border2.lblPrefix.Width = this.RCSpeed.lblPrefix.Width = this.RCLevel.lblPrefix.Width = this.RCNoise.lblPrefix.Width = 55;
			this.XPosition.lblUnit.Width = this.Border1.lblUnit.Width = this.Border2.lblUnit.Width = this.RCSpeed.lblUnit.Width = this.RCLevel.lblUnit.Width = this.RCNoise.lblUnit.Width = 30;
			this.Border2.Slider.SmallChange = this.Border1.Slider.SmallChange = this.XPosition.Slider.SmallChange = 1;
			this.Border2.Slider.LargeChange = this.Border1.Slider.LargeChange = this.XPosition.Slider.LargeChange = 10;
            this.Border2.Slider.TickFrequency = this.Border1.Slider.TickFrequency = this.XPosition.Slider.TickFrequency = 10;
            this.XPosition.TextConverter = new FloatTypeConverter0();			// Convert from and to string
            this.Border1.TextConverter = new FloatTypeConverter0();              // Convert from and to string
            this.Border2.TextConverter = new FloatTypeConverter0();              // Convert from and to string
			this.RCSpeed.TextConverter = new FloatTypeConverter1();              // Convert from and to string
			this.RCSpeed.Slider.SmallChange = 0.1; this.RCSpeed.Slider.LargeChange = this.RCSpeed.Slider.TickFrequency = 1; this.RCSpeed.Slider.IsSnapToTickEnabled = true;
			this.RCLevel.TextConverter = new FloatTypeConverter0();              // Convert from and to string
			this.RCNoise.TextConverter = new FloatTypeConverter0();              // Convert from and to string
			this.RCLevel.Slider.SmallChange = this.RCNoise.Slider.SmallChange = 1;
			this.RCLevel.Slider.LargeChange = this.RCNoise.Slider.LargeChange = 10;
			this.RCLevel.Slider.TickFrequency = this.RCNoise.Slider.TickFrequency = 10;
		}
		private void RC_ValueChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			RCubeSimSettings sim = this.selectedSensor?.RCubeSimulation;
			if (sim == null)
				return;
			if (this.XPosition.Equals(sender))
				sim.XPosition = Convert.ToSingle(this.XPosition.Value);
			else if (this.Border1.Equals(sender))
				sim.FirstBorder = Convert.ToSingle(this.Border1.Value);
			else if (this.Border2.Equals(sender))
				sim.SecondBorder = Convert.ToSingle(this.Border2.Value);
			else if (this.RCSpeed.Equals(sender))
				sim.Speed = Convert.ToSingle(this.RCSpeed.Value);
			else if (this.RCLevel.Equals(sender))
				sim.Level = Convert.ToSingle(this.RCLevel.Value);
			else if (this.RCNoise.Equals(sender))
				sim.Noise = Convert.ToSingle(this.RCNoise.Value);
		}
		private void OnRCMovingObjectChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			RCubeSimSettings sim = this.selectedSensor?.RCubeSimulation;
			if (sim == null)
				return;
			sim.IsMovingTarget = (this.MovingObject.IsChecked ?? false);
		}
		private void UpdateSensorData_RCubePage(SensorCompleteData scd, IDeviceSWInfo SWInfo)
		{
			Boolean bValidDevice = SWInfo != null && SWInfo.UserIfcID.IsDefined;
			Boolean bDeveloper = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1054 && VersionUtil.VersionMM(SWInfo) >= 700);
			Boolean bPerformanceI = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1218 && VersionUtil.VersionMM(SWInfo) >= 600);
			Boolean bPerformanceII = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1216 && VersionUtil.VersionMM(SWInfo) >= 200);
			Boolean bmMPSv2_9 = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1200 && VersionUtil.VersionMM(SWInfo) >= 100);
			this.TabRCube.IsEnabled = !bValidDevice || (bPerformanceI || bPerformanceII || bDeveloper || bmMPSv2_9);

			RCubeSimSettings sim = scd?.sensorSettings?.RCubeSimulation;
			if (sim == null)
				return;

			this.MovingObject.IsChecked = sim.IsMovingTarget;
			this.XPosition.Value = sim.XPosition;
			this.Border1.Value = sim.FirstBorder;
			this.Border2.Value = sim.SecondBorder;
			this.RCSpeed.Value = sim.Speed;
			this.RCLevel.Value = sim.Level;
			this.RCNoise.Value = sim.Noise;
		}
		#endregion
		#region Targets
		private void InitTargetsPage()
		{
			Double fLabelWidth = this.lblTargetsNbLanes.Width;
			this.TargetsNbObjects.lblUnit.Width = 20;
			this.TargetsNbObjects.lblPrefix.Width = fLabelWidth-30;
			this.TargetsNbObjects.Slider.SmallChange = this.TargetsNbLanes.LowerSlider.SmallChange = this.TargetsNbLanes.UpperSlider.SmallChange = 1;
			this.TargetsNbLanes.LowerSlider.LargeChange = this.TargetsNbLanes.UpperSlider.LargeChange = 1;
			this.TargetsNbLanes.LowerSlider.TickFrequency = this.TargetsNbLanes.UpperSlider.TickFrequency = 1;
			this.TargetsNbLanes.UpperSlider.IsSnapToTickEnabled = this.TargetsNbLanes.LowerSlider.IsSnapToTickEnabled = true;
			this.TargetsNbObjects.Slider.LargeChange = this.TargetsNbObjects.Slider.TickFrequency = 10;
			this.TargetsNbObjects.Slider.IsSnapToTickEnabled = false;
			this.TargetsNbObjects.TextConverter = new FloatTypeConverter0();			// Convert from and to string

			this.TargetsFirstLaneOffset.lblUnit.Width = 20;
			this.TargetsFirstLaneOffset.lblPrefix.Width = fLabelWidth - 30;
			this.TargetsFirstLaneOffset.Slider.SmallChange = 1;
			this.TargetsFirstLaneOffset.Slider.LargeChange = this.TargetsFirstLaneOffset.Slider.TickFrequency = 10;
			this.TargetsFirstLaneOffset.Slider.IsSnapToTickEnabled = false;
			this.TargetsFirstLaneOffset.TextConverter = new FloatTypeConverter1();			// Convert from and to string

			this.TargetsSpeedFirstLane.lblUnit.MinWidth = TargetsSpeedDeltaLane.lblUnit.MinWidth = 30;
			this.TargetsSpeedFirstLane.lblPrefix.Width = this.TargetsSpeedDeltaLane.lblPrefix.Width = fLabelWidth - 30;
			this.TargetsLevel.lblPrefix.Width = this.lblTargetsPortIdx.MinWidth - 20;
			this.TargetsNoise.lblPrefix.Width = this.lblTargetsPortIdx.MinWidth - 20;

			this.TargetsLevel.lblPrefix.Width = this.TargetsNoise.lblPrefix.Width = this.lblTargetsPortIdx.Width = this.lblTargetsRCS.Width = this.lblTargetsFlags.Width;
			this.TargetsLevel.Slider.SmallChange = this.TargetsNoise.Slider.SmallChange = this.TargetsSpeedFirstLane.Slider.SmallChange = this.TargetsSpeedDeltaLane.Slider.SmallChange = 1;
			this.TargetsLevel.Slider.LargeChange = this.TargetsNoise.Slider.LargeChange = this.TargetsSpeedFirstLane.Slider.LargeChange = this.TargetsSpeedDeltaLane.Slider.LargeChange = 10;
			this.TargetsLevel.Slider.TickFrequency = this.TargetsNoise.Slider.TickFrequency = this.TargetsSpeedFirstLane.Slider.TickFrequency = this.TargetsSpeedDeltaLane.Slider.TickFrequency = 10;
			this.TargetsLevel.TextConverter = new FloatTypeConverter0();			// Convert from and to string
			this.TargetsNoise.TextConverter = new FloatTypeConverter0();			// Convert from and to string
			this.TargetsLevel.Slider.IsSnapToTickEnabled = this.TargetsNoise.Slider.IsSnapToTickEnabled = true;
			this.TargetsSpeedFirstLane.TextConverter = new FloatTypeConverter1();             // Convert from and to string
			this.TargetsSpeedDeltaLane.TextConverter = new FloatTypeConverter1();             // Convert from and to string
			this.TargetsSpeedFirstLane.Slider.IsSnapToTickEnabled = this.TargetsSpeedDeltaLane.Slider.IsSnapToTickEnabled = false;
			this.TargetsNbObjects.TextConverter = new FloatTypeConverter0();			// Convert from and to string
			this.lblLaneWidth.Content = (String.Format("{0} [m]", WPF.Controls.Properties.Resources.str_width));
			this.lblLaneLength.Content = (String.Format("{0} [m]", WPF.Controls.Properties.Resources.str_length));
		}
		private void UpdateSensorData_TargetsPage(SensorCompleteData scd, IDeviceSWInfo SWInfo)
		{
			Boolean bValidDevice = SWInfo != null && SWInfo.UserIfcID.IsDefined;
			Boolean bDeveloper = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1054 && VersionUtil.VersionMM(SWInfo) >= 700);
			Boolean bPerformanceI = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1218 && VersionUtil.VersionMM(SWInfo) >= 600);
			Boolean bPerformanceII = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1216 && VersionUtil.VersionMM(SWInfo) >= 200);
			Boolean bmMPSv2_9 = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1200 && VersionUtil.VersionMM(SWInfo) >= 100);
			this.TabTargets.IsEnabled = !bValidDevice || (bPerformanceI || bPerformanceII || bDeveloper || bmMPSv2_9);

			TargetSimSettings sim = scd?.sensorSettings?.TargetSimulation;
			if (sim == null)
				return;

			this.TargetsFirstLaneOffset.IsEnabled = this.gbTargets.IsEnabled = this.TargetsLaneWidth.IsEnabled = this.TargetsLaneLength.IsEnabled = (!bValidDevice || bPerformanceII || bDeveloper || bmMPSv2_9);
			if (bPerformanceI)
				this.expTargesParam.IsExpanded = false;

			this.TargetsNoise.Value = (Double)sim.Noise;
			this.TargetsLevel.Value = (Double)sim.Power;
			this.TargetsSpeedFirstLane.Value = (Double)sim.SpeedOuterLanes;
			this.TargetsSpeedDeltaLane.Value = (Double)sim.SpeedDeltaPerLane;
			this.TargetsNbObjects.Value = (Double)sim.NofTargetsPerLane;
			this.TargetsFirstLaneOffset.Value = (Double)sim.FirstLaneOffset;
			this.TargetsNbLanes.LowerValue = (Double)(bPerformanceI ? sim.NofLanes : sim.MinIndexOfPositiveSpeed);
			this.TargetsNbLanes.UpperValue = (Double)sim.NofLanes;
			this.TargetsLaneWidth.Text = (sim.LaneWidth.ToString("F1"));
			this.TargetsLaneLength.Text = (sim.LaneLength.ToString("F0"));
			this.TargetsPortIdx.Text = (sim.TargetListPortIdx.ToString());
			this.TargetsRCS.Text = (sim.RCS.ToString("F3"));
			this.TargetsFlags.Text = (sim.TargetFlags.ToString());
			this.TargetsVarAzimuth.Text = (sim.VarAzimuthAngle.ToString("F6"));
			this.TargetsVarElevation.Text = (sim.VarElevationAngle.ToString("F6"));
			this.TargetsVarRange.Text = (sim.VarRange.ToString("F6"));
			this.TargetsVarSpeed.Text = (sim.VarSpeed.ToString("F6"));
		}
		private void OnTargetSignPosValueChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			sim.MinIndexOfPositiveSpeed = Convert.ToUInt16(Math.Truncate(this.TargetsNbLanes.LowerValue));
		}
		private void OnTargetNbLanesValueChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			sim.NofLanes = Convert.ToUInt16(Math.Truncate(this.TargetsNbLanes.UpperValue));
		}
		private void OnNofTargetsChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			sim.NofTargetsPerLane = Convert.ToUInt16(Math.Truncate(this.TargetsNbObjects.Value));
		}
		private void TargetsFirstLaneOffsetChanged(object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			sim.FirstLaneOffset = Convert.ToSingle(this.TargetsFirstLaneOffset.Value);
		}
		private void TargetsSpeedLaneChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			if (this.TargetsSpeedFirstLane.Equals(sender))
				sim.SpeedOuterLanes = Convert.ToSingle(this.TargetsSpeedFirstLane.Value);
			else if (this.TargetsSpeedDeltaLane.Equals(sender))
				sim.SpeedDeltaPerLane = Convert.ToSingle(this.TargetsSpeedDeltaLane.Value);
		}
		private void OnTargetsLNChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			if (this.TargetsNoise.Equals(sender))
				sim.Noise = Convert.ToSingle(this.TargetsNoise.Value);
			else if (this.TargetsLevel.Equals(sender))
				sim.Power = Convert.ToSingle(this.TargetsLevel.Value);
		}
		private void TB_Change(TextBox tb)
		{
			if (this.UpdatingDialogFields)
				return;
			TargetSimSettings sim = this.selectedSensor?.TargetSimulation;
			if (sim == null)
				return;
			switch (tb.Name)
			{
				case "TargetsLaneWidth": sim.LaneWidth = HMIConverter.getFloat(this.TargetsLaneWidth.Text, sim.LaneWidth); break;
				case "TargetsLaneLength": sim.LaneLength = HMIConverter.getFloat(this.TargetsLaneLength.Text, sim.LaneLength); break;
				case "TargetsFlags": sim.TargetFlags = Convert.ToUInt32(SmartFrame.Generic.TypeConverters.HexTypeConverter.ParseHexString(this.TargetsFlags.Text, System.Globalization.CultureInfo.InvariantCulture, typeof(UInt32))); break;
				case "TargetsPortIdx": sim.TargetListPortIdx = HMIConverter.getUInt16(this.TargetsPortIdx.Text, sim.TargetListPortIdx); break;
				case "TargetsRCS": sim.RCS = HMIConverter.getFloat(this.TargetsRCS.Text, sim.RCS); break;
				case "TargetsVarAzimuth": sim.VarAzimuthAngle = HMIConverter.getFloat(this.TargetsVarAzimuth.Text, sim.VarAzimuthAngle); break;
				case "TargetsVarElevation": sim.VarElevationAngle = HMIConverter.getFloat(this.TargetsVarElevation.Text, sim.VarElevationAngle); break;
				case "TargetsVarRange": sim.VarRange = HMIConverter.getFloat(this.TargetsVarRange.Text, sim.VarRange); break;
				case "TargetsVarSpeed": sim.VarSpeed = HMIConverter.getFloat(this.TargetsVarSpeed.Text, sim.VarSpeed); break;
				default:
					break;
			}
		}
		private void TB_LostFocus(Object sender, RoutedEventArgs e)
		{
			this.TB_Change(sender as TextBox);
		}
		private void TB_KeyUp(Object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				e.Handled = true;
				this.TB_Change(sender as TextBox);
			}
		}
		#endregion
		#region Filter
		private void InitFilterPage()
		{
			this.FLogTime.lblPrefix.Width = this.FLogTimeRange.lblPrefix.Width = 55;
			this.FLogTime.Slider.SmallChange = this.FLogTimeRange.Slider.SmallChange = 100; this.FLogTime.Slider.LargeChange = this.FLogTimeRange.Slider.LargeChange = 1000; this.FLogTime.Slider.TickFrequency = this.FLogTimeRange.Slider.TickFrequency = 10000;
			this.FLogTime.TextConverter = new FloatTypeConverter0();             // Convert from and to string
			this.FLogTimeRange.TextConverter = new FloatTypeConverter0();             // Convert from and to string

			this.SpeedFilter0.LowerSlider.SmallChange = SpeedFilter0.UpperSlider.SmallChange = 1.0; this.SpeedFilter0.LowerSlider.LargeChange = this.SpeedFilter0.UpperSlider.LargeChange = 10.0; this.SpeedFilter0.LowerSlider.TickFrequency = this.SpeedFilter0.UpperSlider.TickFrequency = 20.0;
			this.SpeedFilter0.LowerSlider.IsSnapToTickEnabled = this.SpeedFilter0.UpperSlider.IsSnapToTickEnabled = false;
			this.SpeedFilter1.LowerSlider.SmallChange = SpeedFilter1.UpperSlider.SmallChange = 1.0; this.SpeedFilter1.LowerSlider.LargeChange = this.SpeedFilter1.UpperSlider.LargeChange = 10.0; this.SpeedFilter1.LowerSlider.TickFrequency = this.SpeedFilter1.UpperSlider.TickFrequency = 20.0;
			this.SpeedFilter1.LowerSlider.IsSnapToTickEnabled = this.SpeedFilter1.UpperSlider.IsSnapToTickEnabled = false;
			this.SpeedFilter2.LowerSlider.SmallChange = SpeedFilter2.UpperSlider.SmallChange = 1.0; this.SpeedFilter2.LowerSlider.LargeChange = this.SpeedFilter2.UpperSlider.LargeChange = 10.0; this.SpeedFilter2.LowerSlider.TickFrequency = this.SpeedFilter2.UpperSlider.TickFrequency = 20.0;
			this.SpeedFilter2.LowerSlider.IsSnapToTickEnabled = this.SpeedFilter2.UpperSlider.IsSnapToTickEnabled = false;
			this.SpeedFilter3.LowerSlider.SmallChange = SpeedFilter3.UpperSlider.SmallChange = 1.0; this.SpeedFilter3.LowerSlider.LargeChange = this.SpeedFilter3.UpperSlider.LargeChange = 10.0; this.SpeedFilter3.LowerSlider.TickFrequency = this.SpeedFilter3.UpperSlider.TickFrequency = 20.0;
			this.SpeedFilter3.LowerSlider.IsSnapToTickEnabled = this.SpeedFilter3.UpperSlider.IsSnapToTickEnabled = false;
			this.SpeedFilter4.LowerSlider.SmallChange = SpeedFilter4.UpperSlider.SmallChange = 1.0; this.SpeedFilter4.LowerSlider.LargeChange = this.SpeedFilter4.UpperSlider.LargeChange = 10.0; this.SpeedFilter4.LowerSlider.TickFrequency = this.SpeedFilter4.UpperSlider.TickFrequency = 20.0;
			this.SpeedFilter4.LowerSlider.IsSnapToTickEnabled = this.SpeedFilter4.UpperSlider.IsSnapToTickEnabled = false;

			this.FLogCores.ItemsSource = Enum.GetValues(typeof(SpeedFilterSettings.FilterLogCores));
			this.FLogService.ItemsSource = Enum.GetValues(typeof(SpeedFilterSettings.FilterLogServices));
		}
		private void UpdateSensorData_FilterPage(SensorCompleteData scd, IDeviceSWInfo SWInfo)
		{
			Boolean bValidDevice = SWInfo != null && SWInfo.UserIfcID.IsDefined;
			Boolean bDeveloper = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1054 && VersionUtil.VersionMM(SWInfo) >= 700);
			Boolean bPerformanceI = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1218 && VersionUtil.VersionMM(SWInfo) >= 600);
			Boolean bPerformanceII = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1216 && VersionUtil.VersionMM(SWInfo) >= 200);
			Boolean bmMPSv2_9 = bValidDevice && (SWInfo.UserIfcID.Value == (Int32)SMSInterfaceUtils.InterfaceID.ufc1200 && VersionUtil.VersionMM(SWInfo) >= 100);
			this.TabFilter.IsEnabled = !bValidDevice || (bPerformanceI || bPerformanceII || bDeveloper || bmMPSv2_9);

			SpeedFilterSettings fSettings = scd?.sensorSettings?.FilterSettings;
			if (fSettings == null)
				return;

			this.expLogging.IsEnabled = bDeveloper;
			if (bPerformanceI)
				this.expLogging.IsExpanded = false;

			this.FLogTime.Value = fSettings.Time;
			this.FLogTimeRange.Value = fSettings.TimeRange;
			this.FLogInfo.IsChecked = 0 != (((Byte)SpeedFilterSettings.FilterLogLevels.Info) & ((Byte)fSettings.LogLevel));
			this.FLogDebug.IsChecked = 0 != (((Byte)SpeedFilterSettings.FilterLogLevels.Debug) & ((Byte)fSettings.LogLevel));
			this.FLogWarning.IsChecked = 0 != (((Byte)SpeedFilterSettings.FilterLogLevels.Warning) & ((Byte)fSettings.LogLevel));
			this.FLogError.IsChecked = 0 != (((Byte)SpeedFilterSettings.FilterLogLevels.Error) & ((Byte)fSettings.LogLevel));
			this.FLogCores.SelectedItem = fSettings.LogCores;
			this.FLogService.SelectedItem = fSettings.LogService;

			this.SpeedFilter0.UpperValue = this.SpeedFilter1.UpperValue = this.SpeedFilter2.UpperValue = this.SpeedFilter3.UpperValue = this.SpeedFilter4.UpperValue = SpeedFilter0.UpperSlider.Maximum;

			this.SpeedFilter0.IsEnabled = fSettings.FilterSpeedLimits.Length > 0;
			if (fSettings.FilterSpeedLimits.Length > 0)
			{
				this.SpeedFilter0.LowerValue = fSettings.FilterSpeedLimits[0].Item1;
				this.SpeedFilter0.UpperValue = fSettings.FilterSpeedLimits[0].Item2;
			}
			this.SpeedFilter1.IsEnabled = fSettings.FilterSpeedLimits.Length > 1;
			if (fSettings.FilterSpeedLimits.Length > 1)
			{
				this.SpeedFilter1.LowerValue = fSettings.FilterSpeedLimits[1].Item1;
				this.SpeedFilter1.UpperValue = fSettings.FilterSpeedLimits[1].Item2;
			}
			this.SpeedFilter2.IsEnabled = fSettings.FilterSpeedLimits.Length > 2;
			if (fSettings.FilterSpeedLimits.Length > 2)
			{
				this.SpeedFilter2.LowerValue = fSettings.FilterSpeedLimits[2].Item1;
				this.SpeedFilter2.UpperValue = fSettings.FilterSpeedLimits[2].Item2;
			}
			this.SpeedFilter3.IsEnabled = fSettings.FilterSpeedLimits.Length > 3;
			if (fSettings.FilterSpeedLimits.Length > 3)
			{
				this.SpeedFilter3.LowerValue = fSettings.FilterSpeedLimits[3].Item1;
				this.SpeedFilter3.UpperValue = fSettings.FilterSpeedLimits[3].Item2;
			}
			this.SpeedFilter4.IsEnabled = fSettings.FilterSpeedLimits.Length > 4;
			if (fSettings.FilterSpeedLimits.Length > 4)
			{
				this.SpeedFilter4.LowerValue = fSettings.FilterSpeedLimits[4].Item1;
				this.SpeedFilter4.UpperValue = fSettings.FilterSpeedLimits[4].Item2;
			}
		}
		private void OnFilterLimitChange(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			Int32 index = -1;
			if (this.SpeedFilter0.Equals(sender)) index = 0;
			if (this.SpeedFilter1.Equals(sender)) index = 1;
			if (this.SpeedFilter2.Equals(sender)) index = 2;
			if (this.SpeedFilter3.Equals(sender)) index = 3;
			if (this.SpeedFilter4.Equals(sender)) index = 4;
			if ((0 > index) || (index >= fSettings.FilterSpeedLimits.Length))
				return;
			if (sender is RangeSlider speedFilter)
				fSettings.FilterSpeedLimits[index] = new Tuple<Single, Single>(Convert.ToSingle(speedFilter.LowerValue), Convert.ToSingle(speedFilter.UpperValue));
            }
        private void OnFLogLevelChanged(Object sender, RoutedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			SpeedFilterSettings.FilterLogLevels level = SpeedFilterSettings.FilterLogLevels.None;
			if (this.FLogInfo.IsChecked.Value) level |= SpeedFilterSettings.FilterLogLevels.Info;
			if (this.FLogDebug.IsChecked.Value) level |= SpeedFilterSettings.FilterLogLevels.Debug;
			if (this.FLogWarning.IsChecked.Value) level |= SpeedFilterSettings.FilterLogLevels.Warning;
			if (this.FLogError.IsChecked.Value) level |= SpeedFilterSettings.FilterLogLevels.Error;
			fSettings.LogLevel = level;
		}
		private void OnFLogTimeValueChanged(Object sender, RoutedEventArgs e)
        {
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			fSettings.Time = Convert.ToUInt32(Math.Truncate(this.FLogTime.Value));
        }
		private void OnFLogTimeRangeValueChanged(Object sender, RoutedEventArgs e)
        {
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			fSettings.TimeRange = Convert.ToUInt32(Math.Truncate(this.FLogTimeRange.Value));
        }
		private void OnFLogCoresSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			fSettings.LogCores = (SpeedFilterSettings.FilterLogCores) this.FLogCores.SelectedItem;
		}
		private void OnFLogServiceSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.UpdatingDialogFields)
				return;
			SpeedFilterSettings fSettings = this.selectedSensor?.FilterSettings;
			if (fSettings == null)
				return;
			fSettings.LogService = (SpeedFilterSettings.FilterLogServices) this.FLogService.SelectedItem;
		}
		#endregion

		#region Properties
		private TISFSettings tisf { get { return this.TMEMControl?.Settings?.TISF; } }
        private SensorSettings selectedSensor { get { return this.cbDevice?.SelectedItem as SensorSettings; } }
		private TISFBatchHelper.SimulationMode SelectedSimMode
		{
			get
			{
				if (this.TabObjects.IsSelected)
				{
					if (!this.UseLanes.IsChecked ?? false)
						return TISFBatchHelper.SimulationMode.ObjectSpline;
					else
						return TISFBatchHelper.SimulationMode.ObjectLane;
				}
				else if (this.TabTargets.IsSelected)
				{
					return TISFBatchHelper.SimulationMode.Target;
				}
				else if (this.TabRCube.IsSelected)
				{
					return TISFBatchHelper.SimulationMode.RCube;
				}
				else if (this.TabFilter.IsSelected)
				{
					return TISFBatchHelper.SimulationMode.Filter;
				}
				else
				{
					return TISFBatchHelper.SimulationMode.Operational;
				}
			}
		}
		#endregion
		#region CTor - initialization
		public TWSimulation(View_TMEMConfigurator Master)
		{
			this.Master = Master;
			this.TMEMControl = Master.form.MDXControl;

			this.InitializeComponent();
            this.KeyText = TMEMConfigurator.Properties.Resources.str_TWSimulation_Key;
            this.Title = TMEMConfigurator.Properties.Resources.str_TWSimulation_Title;
            this.Subtitle = TMEMConfigurator.Properties.Resources.str_TWSimulation_Subtitle;

            this.SensorSelectCtrl = new SensorSelectProxy(TMEMControl);
            this.SensorSelectCtrl.Execute += this.SelectCtrl_Execute;
            this.SensorSelectCtrl.Visible = true;
            this.SensorSelectCtrl.Active = true;

            this.InitObjectPage();
			this.InitTargetsPage();
			this.InitRCubePage();
			this.InitFilterPage();
		}

        public override void Dispose()
        {
            if (this.SensorSelectCtrl!=null)
            {
                this.SensorSelectCtrl.Execute -= this.SelectCtrl_Execute;
                this.SensorSelectCtrl.Dispose();
            }
            this.SensorSelectCtrl = null;

            this.TMEMControl = null;
            this.Master = null;
            base.Dispose();
        }
		#endregion
		#region OnPageEnter/Leaving/Leave
		public override void OnPageEnter()
		{
            base.OnPageEnter();

			this.orgSensorVisibility = new List<Boolean>(this.TMEMControl.Settings.SensorBeamVisible);
			this.ReinitSensors();

			this.TMEMControl.PropertyChanged += this.PropertyChangedHandler;
			this.TMEMControl.Invalidate();

			Controller.Instance.EnsureMonitoring();
        }

        public override Boolean OnPageLeaving()
        {
			this.Master.form.MDXControl.PropertyChanged -= this.PropertyChangedHandler;
            return base.OnPageLeaving();
        }

        public override void OnPageLeave()
		{
			this.SensorSelectCtrl.deInitDX3D(this.TMEMControl);
            this.Master.form.MDXControl.HMIControls.Remove(this.SensorSelectCtrl);
            this.TMEMControl.Settings.SensorBeamVisible = this.orgSensorVisibility;

			base.OnPageLeave();
		}
		#endregion
		#region control proxy
		private void SelectCtrl_Execute(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!(e is SensorSelectProxy.Data data))
                return;
			if ((SensorSelectProxy.Action.Select == data.action) && this.TMEMControl.Settings.TISF.validSensorKey(data.key))
			{
				this.cbDevice.SelectedItem = this.TMEMControl.Settings.TISF.Sensors[data.key];
				this.SensorSelectCtrl.Selected = data.key;
				this.TMEMControl.Invalidate();
			}
		}
		#endregion
		#region UpdateSensorCtrl + UpdateSensorData
        private System.Windows.Rect getPlaceholder()
        {
            return	new System.Windows.Rect(new System.Windows.Point(184, this.ActualHeight - 35), new System.Windows.Size(this.ActualWidth - 6, 80));
        }

		private void ResetInfo()
		{
			if (null != this.txtInfo)
			{
				this.txtInfo.Text = String.Empty;
				this.txtInfo.Visibility = Visibility.Hidden;
				this.txtInfo.Foreground = System.Windows.Media.Brushes.Black;
			}

		}
		private void OncbDeviceSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
			this.ResetInfo();
			SensorSettings sensorSettings = this.selectedSensor;
			if (sensorSettings != null)
            {
                this.TMEMControl.getSensorData(sensorSettings.Key);
                this.SensorSelectCtrl.Selected = sensorSettings.Key;
				ApplyBtn.BottomRowText = LoadBtn.BottomRowText = sensorSettings.HMIName;
                ApplyBtn.IsEnabled = LoadBtn.IsEnabled = true;
                this.UpdateSensorData();
            }
            else
            {
				ApplyBtn.BottomRowText = LoadBtn.BottomRowText = string.Empty;
				ApplyBtn.IsEnabled = LoadBtn.IsEnabled = false;
			}
			this.UpdateTWButtons(sensorSettings);
			this.TMEMControl.Invalidate();
        }

        protected void CommitChange(Object s, CompareTISFResult change, String UndoRedoInfo)
        {
			if (inReinitSensors)
				return;
			Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
        }

		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			Controller.Instance.EnsureMonitoring();
			Master?.tisfBatchHelper?.SetSimulation(this.selectedSensor?.Key ?? -1, this.SelectedSimMode);
		}

		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			Master?.tisfBatchHelper?.StopSimulation(this.selectedSensor?.Key ?? -1);
		}
		#endregion
		#region events of the static sensor parameter group box
		private void ButtonLoad_Click(Object sender, RoutedEventArgs e)
        {
			this.ResetInfo();
			this.Load(this.GetSensorsForBatch(false));
		}
        private void ButtonApply_Click(Object sender, RoutedEventArgs e)
		{
			this.ResetInfo();
			this.Apply(this.GetSensorsForBatch(false));
		}
		private void ButtonLoadAll_Click(object sender, RoutedEventArgs e)
		{
			this.ResetInfo();
			this.Load(this.GetSensorsForBatch(true));
		}
		private void ButtonApplyAll_Click(object sender, RoutedEventArgs e)
		{
			this.ResetInfo();
			this.Apply(this.GetSensorsForBatch(true));
		}
		private void UpdateTWButtons()
		{
			this.UpdateTWButtons(this.selectedSensor);
		}
		private void UpdateTWButtons(SensorSettings sensor)
		{
			IDeviceSWInfo SWInfo = Master?.GetExistingDeviceProxy(sensor?.Key ?? -1)?.SWInfo();
			bool bValid = sensor != null && SWInfo != null && SWInfo.UserIfcID.IsDefined;

			this.LoadAllBtn.IsEnabled = this.ApplyAllBtn.IsEnabled = 1 < this.tisf.Sensors.Count;
			this.LoadAllBtn.Visibility = this.ApplyAllBtn.Visibility = 1 < this.tisf.Sensors.Count ? Visibility.Visible : Visibility.Hidden;

			this.LoadBtn.IsEnabled = this.ApplyBtn.IsEnabled = bValid;
			this.LoadBtn.Visibility = this.ApplyBtn.Visibility = sensor != null ? Visibility.Visible : Visibility.Hidden;

			this.btnStart.IsEnabled = this.btnStop.IsEnabled = bValid;

			foreach (SensorSettings sns in this.tisf.Sensors.Values)
			{
				this.TMEMControl.Settings.SetSensorBeamVisible(sns.SensorNr, sensor == null || sensor == sns);
			}
		}
		#endregion
		#region ReinitSensors + UpdateSensorData
		private void ReinitSensors()
		{
			try
			{
				this.inReinitSensors = true;
				this.cbDevice.ItemsSource = this.Master.settings.TISF.Sensors.Values.OrderBy(a => a.Key);

				this.SensorSelectCtrl.deInitDX3D(this.TMEMControl);
				this.TMEMControl.HMIControls.Remove(this.SensorSelectCtrl);
				this.SensorSelectCtrl.Reset();
				foreach (SensorSettings sensor in this.tisf.Sensors.Values)
				{
					this.SensorSelectCtrl.AddSensor(sensor.Key);
				}
				this.SensorSelectCtrl.initDX3D(this.TMEMControl);
				this.TMEMControl.HMIControls.Add(this.SensorSelectCtrl);

				this.cbDevice.SelectedIndex = -1;
				this.cbDevice.SelectedIndex = 0;
				this.cbDevice.Items.Refresh();
				SensorSettings sns = this.cbDevice.SelectedItem as SensorSettings;
				if (sns != null)
				{
					this.SensorSelectCtrl.Selected = sns.Key;
				}
				this.cbDevice.IsEnabled = this.TMEMControl.Settings.TISF.Sensors.Count > 1;
			}
			catch { }
			finally {this.inReinitSensors = false;}
		}
		private void UpdateSensorData()
        {
            SensorSettings sensorSettings = this.selectedSensor;
            SensorCompleteData scd = this.TMEMControl?.getSensorData(sensorSettings?.Key ?? -1);
			IDeviceSWInfo SWInfo = this.Master?.GetExistingDeviceProxy(sensorSettings?.Key ?? -1)?.SWInfo();
			try
            {
                this.UpdatingDialogFields = true;
                this.UpdateSensorData_ObjectPage(scd, SWInfo);
                this.UpdateSensorData_TargetsPage(scd, SWInfo);
                this.UpdateSensorData_RCubePage(scd, SWInfo);
                this.UpdateSensorData_FilterPage(scd, SWInfo);
            }
            catch { }
            finally
            {
                this.UpdatingDialogFields = false;
            }
        }
        #endregion

        #region PropertyChangedHandler

        /// <summary>
        ///  Standard PropertyChanged Handler created manually
        ///  Behandlung added Sensoren/Sensoren entfernen
        /// </summary>
        /// <param name="sender">Sender: Controls, and so on</param>
        /// <param name="e">instance of PropertyChangedEventArgs, allways the PropertyChanged-object</param>
        public virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {	
			if (this.tisf.Sensors.Equals(sender))
			{   // Sensor hinzugefügt oder entfernt
				this.ReinitSensors();
			}

			if ("HWProxiesUpdate".Equals(e.PropertyName))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
				{
                    this.UpdateSensorData();
                    this.UpdateTWButtons();
                    this.TMEMControl?.Invalidate();
				}));
			}
        }
		#endregion

		#region Batch load/apply
		private SensorSettings[] GetSensorsForBatch(Boolean all)
		{
			if (all)
				return this.Master.settings.TISF.Sensors.Values.Where(a => a.IsActive).ToArray();
			SensorSettings sensor = this.selectedSensor;
			if (sensor != null && sensor.IsActive)
				return new SensorSettings[] { sensor };
			return null;
		}

		private void Apply(SensorSettings[] sensors)
		{
			if (sensors == null || sensors.Length == 0)
				return;
			BGWDelegate[] functions = new BGWDelegate[] { TISFBatchHelper.EnsureHWVersionBGW, this.ApplySimOSettingsBGW };
			BGWArguments args = new BGWArguments(functions, new BGWDelegateArguments(sensors));
			args.Owner = this.Root as System.Windows.Window;
			args.OnFinalBatch = this.Master.tisfBatchHelper.SaveParameterToSensorBGW;
			args.OnWorkCompleted = this.OnWorkCompletedApplyBGW;
			args.DlgPosition = this.getPlaceholder();
			args.FunctionsInfo = new String[] { TMEMConfigurator.Properties.Resources.CheckHWVersionBGW, TMEMConfigurator.Properties.Resources.IWRelays_bgwApply_0 };
			args.FunctionsStartPercentage = new Int32[] { 2, 5, 90 };
			this.Master.BBGW.Run(args);
		}

		private void Load(SensorSettings[] sensors)
		{
			if (sensors == null || sensors.Length == 0)
				return;
			BGWDelegate[] functions = new BGWDelegate[] { TISFBatchHelper.EnsureHWVersionBGW, this.LoadSimOSettingsFillBGW };
			BGWArguments args = new BGWArguments(functions, new BGWDelegateArguments(sensors));
			args.OnFinalBatch = this.LoadSimOSettingsGetBGW;
			args.OnWorkCompleted = this.OnWorkCompletedLoadBGW;
			args.Owner = this.Root as System.Windows.Window;
			args.DlgPosition = this.getPlaceholder();
			args.FunctionsInfo = new String[] { TMEMConfigurator.Properties.Resources.CheckHWVersionBGW, TMEMConfigurator.Properties.Resources.IWRelays_bgwLoad_0 };
			args.FunctionsStartPercentage = new Int32[] { 2, 5, 80 };
			this.Master.BBGW.Run(args);
		}

		internal String ApplySimOSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			if (Context == null)
				return String.Empty;
			List<SensorSettings> sensors = Context.Sensors;
			if (sensors != null)
			{
				foreach (SensorSettings sensor in sensors)
				{
					String result = Master.tisfBatchHelper.SendSimulationSettings(sensor.Key, TISFBatchHelper.SimulationMode.Operational);
					if (!String.IsNullOrEmpty(result))
						return result;
				}
			}
			return String.Empty;
		}

		internal String LoadSimOSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			if (Context == null)
				return String.Empty;
			List<SensorSettings> sensors = Context.Sensors;
			if (sensors != null)
			{
				foreach (SensorSettings sensor in sensors)
				{
					String result = Master.tisfBatchHelper.LoadSimulationSettings_Fill(sensor.Key, TISFBatchHelper.SimulationMode.Operational);
					if (!String.IsNullOrEmpty(result))
						return result;
				}
			}
			return String.Empty;
		}

		internal String LoadSimOSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
		{
			if (Context == null)
				return String.Empty;
			List<SensorSettings> sensors = Context.Sensors;
			if (sensors != null)
			{
				try
				{
					foreach (SensorSettings sensor in sensors)
					{
						String result = Master.tisfBatchHelper.LoadSimulationSettings_GetValues(sensor.Key, TISFBatchHelper.SimulationMode.Operational);
						if (!String.IsNullOrEmpty(result))
							return result;
					}
				}
				finally
				{
					this.Dispatcher.Invoke(new Action(this.UpdateSensorData));
				}
			}
			return String.Empty;
		}

		private void OnWorkCompletedLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
		{
			BatchBackgroundWorker.OnWorkCompleted(this.txtInfo, WPF.Controls.Properties.Resources.btnLoadText, Result);
		}

		private void OnWorkCompletedApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, String Result)
		{
			BatchBackgroundWorker.OnWorkCompleted(this.txtInfo, WPF.Controls.Properties.Resources.btnApplyText, Result);
		}
		#endregion
	}
}
