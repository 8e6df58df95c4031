/*
 * Lists the devices found by auto detection and lets each one be matched to an existing sensor or
 * TMIB setting, or to a create-new entry. DetectedSensors and DetectedTMIBs feed two sorted
 * CollectionViewSources that the constructor builds, and the sensor view also hides every sensor
 * already assigned to a TMIB. OnSensorSelection and OnTMIBSelection write the chosen key and name
 * onto the detected device and take that key away from the device that held it before.
 * RefreshFilter runs the sensor filter again after assignments change.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
	/// <summary>
	/// Interaktionslogik für AutoDetectControl.xaml
	/// </summary>
	public partial class AutoDetectControl : UserControl
	{
		/// <summary>
		/// Builds a new dictionary on every read, holding only a placeholder keyed -1 with the
		/// create-new text; the selection handlers treat -1 as no existing setting.
		/// </summary>
		public static Dictionary<int, SensorSettings> NewSensor
		{
			get { return new Dictionary<int, SensorSettings>() { [-1] = new SensorSettings() { Key = -1, HMIName = Properties.Resources.str_CreateNew } }; }
		}

		public static Dictionary<int, TMIBSettings> NewTMIB
		{
			get { return new Dictionary<int, TMIBSettings>() { [-1] = new TMIBSettings() { Key = -1, HMIName = Properties.Resources.str_CreateNew } }; }
		}

		public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors
		{
			get { return (ObservableDictionary<uint, SensorTestProtocolWrapper>)GetValue(DetectedSensorsProperty); }
			set { SetValue(DetectedSensorsProperty, value); }
		}
		public static readonly DependencyProperty DetectedSensorsProperty = DependencyProperty.Register(nameof(DetectedSensors), typeof(ObservableDictionary<uint, SensorTestProtocolWrapper>), typeof(AutoDetectControl), new PropertyMetadata(null, OnDetectedSensorsDependencyPropertyChanged));

		public ObservableDictionary<uint, TMIBTestProtocolWrapper> DetectedTMIBs
		{
			get { return (ObservableDictionary<uint, TMIBTestProtocolWrapper>)GetValue(DetectedTMIBsProperty); }
			set { SetValue(DetectedTMIBsProperty, value); }
		}
		public static readonly DependencyProperty DetectedTMIBsProperty = DependencyProperty.Register(nameof(DetectedTMIBs), typeof(ObservableDictionary<uint, TMIBTestProtocolWrapper>), typeof(AutoDetectControl), new PropertyMetadata(null, OnDetectedTMIBsDependencyPropertyChanged));

		public ObservableDictionary<int, SensorSettings> Sensors
		{
			get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); }
			set { SetValue(SensorsProperty, value); }
		}
		public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register(nameof(Sensors), typeof(ObservableDictionary<int, SensorSettings>), typeof(AutoDetectControl), new PropertyMetadata(null));

		public ObservableDictionary<int, TMIBSettings> TMIBs
		{
			get { return (ObservableDictionary<int, TMIBSettings>)GetValue(TMIBsProperty); }
			set { SetValue(TMIBsProperty, value); }
		}
		public static readonly DependencyProperty TMIBsProperty = DependencyProperty.Register(nameof(TMIBs), typeof(ObservableDictionary<int, TMIBSettings>), typeof(AutoDetectControl), new PropertyMetadata(null));

		public CollectionViewSource DetectedSensorsViewSource
		{
			get { return (CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); }
			set { SetValue(DetectedSensorsViewSourceProperty, value); }
		}
		public static readonly DependencyProperty DetectedSensorsViewSourceProperty = DependencyProperty.Register(nameof(DetectedSensorsViewSource), typeof(CollectionViewSource), typeof(AutoDetectControl), new PropertyMetadata(null));

		public CollectionViewSource DetectedTMIBsViewSource
		{
			get { return (CollectionViewSource)GetValue(DetectedTMIBsViewSourceProperty); }
			set { SetValue(DetectedTMIBsViewSourceProperty, value); }
		}
		public static readonly DependencyProperty DetectedTMIBsViewSourceProperty = DependencyProperty.Register(nameof(DetectedTMIBsViewSource), typeof(CollectionViewSource), typeof(AutoDetectControl), new PropertyMetadata(null));

		public string CANBaudrate
		{
			get { return (string)GetValue(CANBaudrateProperty); }
			set { SetValue(CANBaudrateProperty, value); }
		}
		/// <summary>
		/// Shows the not-available text until a value is set; COMPort and NetworkAddress start out
		/// the same way.
		/// </summary>
		public static readonly DependencyProperty CANBaudrateProperty = DependencyProperty.Register(nameof(CANBaudrate), typeof(string), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));

		public string COMPort
		{
			get { return (string)GetValue(COMPortProperty); }
			set { SetValue(COMPortProperty, value); }
		}
		public static readonly DependencyProperty COMPortProperty = DependencyProperty.Register(nameof(COMPort), typeof(string), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));

		public string NetworkAddress
		{
			get { return (string)GetValue(NetworkAddressProperty); }
			set { SetValue(NetworkAddressProperty, value); }
		}
		public static readonly DependencyProperty NetworkAddressProperty = DependencyProperty.Register(nameof(NetworkAddress), typeof(string), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));

		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}
		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(AutoDetectControl), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Tunnel routing: raising it on this control runs handlers from the root of the element
		/// tree down to this control.
		/// </summary>
		public static readonly RoutedEvent NeedsFilterRefreshEvent = EventManager.RegisterRoutedEvent(nameof(NeedsFilterRefresh), RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(AutoDetectControl));
		// Provide CLR accessors for the event
		public event RoutedEventHandler NeedsFilterRefresh { add { AddHandler(NeedsFilterRefreshEvent, value); } remove { RemoveHandler(NeedsFilterRefreshEvent, value); } }

		public AutoDetectControl()
		{
			InitializeComponent();
			// The change callbacks use these view sources without a null check, so they are
			// created here, before any detected devices are assigned.
			DetectedSensorsViewSource = new CollectionViewSource();
			DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
			DetectedTMIBsViewSource = new CollectionViewSource();
			DetectedTMIBsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
		}

		private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectControl control = source as AutoDetectControl;
			// The old source and filter are detached first, so repeated assignments cannot
			// subscribe the filter twice; a null value leaves the view empty with no filter.
			control.DetectedSensorsViewSource.Source = null;
			control.DetectedSensorsViewSource.Filter -= control.DetectedSensorsViewSource_Filter;
			if (args.NewValue != null)
			{
				control.DetectedSensorsViewSource.Source = args.NewValue;
				control.DetectedSensorsViewSource.Filter += control.DetectedSensorsViewSource_Filter;
			}
		}

		private static void OnDetectedTMIBsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectControl control = source as AutoDetectControl;
			// TMIBs get no filter, so every detected TMIB is listed.
			control.DetectedTMIBsViewSource.Source = args.NewValue;
		}

		#region Events
		/// <summary>
		/// A sensor passes only while AssignedTMIB is Guid.Empty, so sensors already assigned to a
		/// TMIB drop out; the cast assumes the view holds the key/value pairs of DetectedSensors.
		/// </summary>
		private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e)
		{
			KeyValuePair<uint, SensorTestProtocolWrapper> item = (KeyValuePair<uint, SensorTestProtocolWrapper>)e.Item;
			e.Accepted = item.Value.AssignedTMIB == Guid.Empty;
		}

		private void OnSensorSelection(object source, RoutedDeviceSelectionEventArgs<SensorTestProtocolWrapper, SensorSettings> args)
		{
			if (DetectedSensors == null) return;

			// A missing device becomes int.MinValue, which Math.Max below turns into -1, and only
			// non-negative keys carry the setting's HMIName. Example: the placeholder (key -1)
			// gives Key -1 and an empty name, while setting 3 gives Key 3 and its HMIName.
			int sensorKey = args.Device?.Key ?? int.MinValue;
			string name = sensorKey >= 0 && args.Device != null ? args.Device.HMIName : string.Empty;
			// This lookup runs before the new key is written, so it finds the sensor that held the
			// key until now; the identity check below spares the device being assigned.
			SensorTestProtocolWrapper previousSensor = DetectedSensors.Values.FirstOrDefault(a => a.Key == sensorKey);

			args.DetectedDevice.Key = Math.Max(sensorKey, -1);
			args.DetectedDevice.Name = name;
			// Example: sensor A is given key 3 while sensor B had key 3, so B goes back to -1 with
			// an empty name.
			if (previousSensor != null && previousSensor != args.DetectedDevice)
			{
				previousSensor.Key = -1;
				previousSensor.Name = string.Empty;
			}
			args.Handled = true;
		}

		private void OnTMIBSelection(object source, RoutedDeviceSelectionEventArgs<TMIBTestProtocolWrapper, TMIBSettings> args)
		{
			if (DetectedTMIBs == null) return;

			int tmibKey = args.Device?.Key ?? int.MinValue;
			// A name is kept only for keys of 48 and up, so key 10 is stored as 10 with an empty
			// name; everything else mirrors OnSensorSelection.
			string name = tmibKey >= 48 && args.Device != null ? args.Device.HMIName : string.Empty;
			TMIBTestProtocolWrapper previousTMIB = DetectedTMIBs.Values.FirstOrDefault(a => a.Key == tmibKey);

			args.DetectedDevice.Key = Math.Max(tmibKey, -1);
			args.DetectedDevice.Name = name;
			if (previousTMIB != null && previousTMIB != args.DetectedDevice)
			{
				previousTMIB.Key = -1;
				previousTMIB.Name = string.Empty;
			}
			args.Handled = true;
		}
		#endregion Events

		public void RefreshFilter()
		{
			// A CollectionViewSource filter does not rerun when an item property such as
			// AssignedTMIB changes, so the view is refreshed explicitly before listeners are told.
			DetectedSensorsViewSource?.View?.Refresh();
			RaiseEvent(new RoutedEventArgs(NeedsFilterRefreshEvent, this));
		}
	}
}
