/*
 * Pairs detected sensors and TMIBs with configured settings entries in a WPF control. Callers bind
 * the detected and configured dictionaries through dependency properties. On Loaded the control
 * wraps the detected dictionaries in sorted CollectionViewSources, filtering sensors to those with
 * no assigned TMIB, and it drops those view sources again on Unloaded. The change callbacks rebind
 * a view source only while it exists, so Loaded and the callbacks together keep each view pointed
 * at the current dictionary. Selection handlers write the chosen settings key and name onto the
 * detected device and clear them from the first other detected device holding that key, and
 * RefreshFilter re-applies the sensor filter and raises NeedsFilterRefresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generics;

using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
	/// <summary>
	/// Interaction logic for AutoDetectControl.xaml
	/// </summary>
	
	public partial class AutoDetectControl
	{
		/// <summary>
		/// Keyed by unsigned id; replacing the dictionary runs
		/// OnDetectedSensorsDependencyPropertyChanged, which moves the view source and its filter
		/// to the new value.
		/// </summary>
		public static readonly DependencyProperty DetectedSensorsProperty
			= DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, DetectedSensor>), typeof(AutoDetectControl), new PropertyMetadata(null, OnDetectedSensorsDependencyPropertyChanged));

		public static readonly DependencyProperty DetectedTMIBsProperty
			= DependencyProperty.Register("DetectedTMIBs", typeof(ObservableDictionary<uint, DetectedTMIB>), typeof(AutoDetectControl), new PropertyMetadata(null, OnDetectedTMIBsDependencyPropertyChanged));

		/// <summary>
		/// Configured sensor settings keyed by Int32; there is no change callback, so nothing in
		/// this class reacts when the dictionary is replaced.
		/// </summary>
		public static readonly DependencyProperty SensorsProperty
			= DependencyProperty.Register("Sensors", typeof(ObservableDictionary<Int32, SensorSettings>), typeof(AutoDetectControl), new PropertyMetadata(null));

		public static readonly DependencyProperty TMIBsProperty
			= DependencyProperty.Register("TMIBs", typeof(ObservableDictionary<Int32, TMIBSettings>), typeof(AutoDetectControl), new PropertyMetadata(null));

		/// <summary>
		/// Null until Loaded creates it and null again after Unloaded; the change callbacks and
		/// RefreshFilter check for that null.
		/// </summary>
		public static readonly DependencyProperty DetectedSensorsViewSourceProperty
			= DependencyProperty.Register("DetectedSensorsViewSource", typeof(CollectionViewSource), typeof(AutoDetectControl), new PropertyMetadata(null));

		public static readonly DependencyProperty DetectedTMIBsViewSourceProperty
			= DependencyProperty.Register("DetectedTMIBsViewSource", typeof(CollectionViewSource), typeof(AutoDetectControl), new PropertyMetadata(null));

		/// <summary>
		/// Each access builds a fresh one-entry dictionary keyed -1, the same value the selection
		/// handlers store for "no existing settings", labelled with the create-new resource text.
		/// </summary>
		public static Dictionary<Int32, SensorSettings> NewSensor
		{
			get
			{
				Dictionary<Int32, SensorSettings> newSensor = new Dictionary<Int32, SensorSettings>
				{
					{ -1, new SensorSettings { Key = -1, HMIName = Properties.Resources.str_CreateNew } }
				};

				return newSensor;
			}
		}

		/// <summary>
		/// Uses the same -1 key as NewSensor, so choosing either entry leaves the detected device
		/// with key -1 and an empty name; only the label differs.
		/// </summary>
		public static Dictionary<Int32, SensorSettings> IgnoreSensor
		{
			get
			{
				Dictionary<Int32, SensorSettings> ignoreSensor = new Dictionary<Int32, SensorSettings>
				{
					{ -1, new SensorSettings { Key = -1, HMIName = "Ignore" } }
				};

				return ignoreSensor;
			}
		}

		public static Dictionary<Int32, TMIBSettings> NewTMIB
		{
			get
			{
				Dictionary<Int32, TMIBSettings> newTMIB = new Dictionary<Int32, TMIBSettings>
				{
					{ -1, new TMIBSettings { Key = -1, HMIName = Properties.Resources.str_CreateNew } }
				};

				return newTMIB;
			}
		}

		public static Dictionary<Int32, TMIBSettings> IgnoreTMIB
		{
			get
			{
				Dictionary<Int32, TMIBSettings> ignoreTMIB = new Dictionary<Int32, TMIBSettings>
				{
					{ -1, new TMIBSettings { Key = -1, HMIName = "Ignore" } }
				};

				return ignoreTMIB;
			}
		}

		public ObservableDictionary<UInt32, DetectedSensor> DetectedSensors
		{
			get { return (ObservableDictionary<UInt32, DetectedSensor>)GetValue(DetectedSensorsProperty); }
			set { SetValue(DetectedSensorsProperty, value); }
		}

		public ObservableDictionary<UInt32, DetectedTMIB> DetectedTMIBs
		{
			get { return (ObservableDictionary<UInt32, DetectedTMIB>)GetValue(DetectedTMIBsProperty); }
			set { SetValue(DetectedTMIBsProperty, value); }
		}

		public ObservableDictionary<Int32, SensorSettings> Sensors
		{
			get { return (ObservableDictionary<Int32, SensorSettings>)GetValue(SensorsProperty); }
			set { SetValue(SensorsProperty, value); }
		}

		public ObservableDictionary<Int32, TMIBSettings> TMIBs
		{
			get { return (ObservableDictionary<Int32, TMIBSettings>)GetValue(TMIBsProperty); }
			set { SetValue(TMIBsProperty, value); }
		}

		public CollectionViewSource DetectedSensorsViewSource
		{
			get { return (CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); }
			set { SetValue(DetectedSensorsViewSourceProperty, value); }
		}

		public CollectionViewSource DetectedTMIBsViewSource
		{
			get { return (CollectionViewSource)GetValue(DetectedTMIBsViewSourceProperty); }
			set { SetValue(DetectedTMIBsViewSourceProperty, value); }
		}

		/// <summary>
		/// The connection fields show the not-available resource text until a caller sets them.
		/// </summary>
		public static readonly DependencyProperty CANBaudrateProperty
			= DependencyProperty.Register("CANBaudrate", typeof(String), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));
		public string CANBaudrate
		{
			get { return (string)GetValue(CANBaudrateProperty); }
			set { SetValue(CANBaudrateProperty, value); }
		}

		public static readonly DependencyProperty COMPortProperty
			= DependencyProperty.Register("COMPort", typeof(String), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));
		public string COMPort
		{
			get { return (string)GetValue(COMPortProperty); }
			set { SetValue(COMPortProperty, value); }
		}

		public static readonly DependencyProperty NetworkAddressProperty
			= DependencyProperty.Register("NetworkAddress", typeof(string), typeof(AutoDetectControl), new PropertyMetadata(Properties.Resources.str_NotAvailable));
		public string NetworkAddress
		{
			get { return (string)GetValue(NetworkAddressProperty); }
			set { SetValue(NetworkAddressProperty, value); }
		}

		public static readonly DependencyProperty ErrorMessageProperty
			= DependencyProperty.Register("ErrorMessage", typeof(string), typeof(AutoDetectControl), new PropertyMetadata(String.Empty));
		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}

		/// <summary>
		/// While true, RefreshFilter returns at once without refreshing or raising its event.
		/// </summary>
		public static readonly DependencyProperty IsDetectionCompleteProperty
	= DependencyProperty.Register("IsDetectionComplete", typeof(bool), typeof(AutoDetectControl), new PropertyMetadata(false));
		public bool IsDetectionComplete
		{
			get { return (bool)GetValue(IsDetectionCompleteProperty); }
			set { SetValue(IsDetectionCompleteProperty, value); }
		}

		/// <summary>
		/// When false, OnTMIBSelection sets UseForPlanning only for TMIBs given a key other than
		/// -1.
		/// </summary>
		public static readonly DependencyProperty AllowCreateDevicesProperty
= DependencyProperty.Register("AllowCreateDevices", typeof(bool), typeof(AutoDetectControl), new PropertyMetadata(true));
		public bool AllowCreateDevices
		{
			get { return (bool)GetValue(AllowCreateDevicesProperty); }
			set { SetValue(AllowCreateDevicesProperty, value); }
		}



		public static readonly DependencyProperty ShowSelectionInfoProperty
		= DependencyProperty.Register("ShowSelectionInfo", typeof(bool), typeof(AutoDetectControl), new PropertyMetadata(false));
		public bool ShowSelectionInfo
		{
			get { return (bool)GetValue(ShowSelectionInfoProperty); }
			set { SetValue(ShowSelectionInfoProperty, value); }
		}


		public AutoDetectControl()
		{
			InitializeComponent();
		}

		private void AutoDetectControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Built only when absent, so a view source supplied from outside is kept as is and
			// gets no sort or filter from here.
			if (DetectedSensorsViewSource == null)
			{
				DetectedSensorsViewSource = new CollectionViewSource();
				DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
				// With no dictionary yet the filter stays off; setting DetectedSensors later runs
				// the change callback, which attaches source and filter together.
				if (DetectedSensors != null)
				{
					DetectedSensorsViewSource.Source = DetectedSensors;
					DetectedSensorsViewSource.Filter += DetectedSensorsViewSource_Filter;
				}
			}

			if (DetectedTMIBsViewSource == null)
			{
				DetectedTMIBsViewSource = new CollectionViewSource();
				DetectedTMIBsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
				// The TMIB view gets the same sort but no filter, and its Source may be null at
				// this point.
				DetectedTMIBsViewSource.Source = DetectedTMIBs;
			}

			// Which communication options appear follows the modules ModuleManager reports as
			// available, checked again on every load.
			ComSetup.ShowRS485 = SmartFrame.App.Manager.ModuleManager.Instance.isRS485ModuleAvailable();
			ComSetup.ShowCAN = SmartFrame.App.Manager.ModuleManager.Instance.isCANModuleAvailable();
			ComSetup.ShowEthernet = SmartFrame.App.Manager.ModuleManager.Instance.isEthernetModuleAvailable();
		}

		private void AutoDetectControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Clearing both makes the next Loaded build fresh view sources, and makes the change
			// callbacks return early while the control is unloaded.
			DetectedSensorsViewSource = null;
			DetectedTMIBsViewSource = null;
		}		

		private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectControl adc = (AutoDetectControl)source;

			// Detaching the old source and filter first means a replaced collection is never
			// filtered twice, and a null value leaves the view empty. The view source only exists
			// while loaded, so a value set outside that time is picked up by Loaded instead.
			if (adc.DetectedSensorsViewSource == null)
				return;
			adc.DetectedSensorsViewSource.Source = null;
			adc.DetectedSensorsViewSource.Filter -= adc.DetectedSensorsViewSource_Filter;

			if (args.NewValue != null)
			{
				adc.DetectedSensorsViewSource.Source = args.NewValue;
				adc.DetectedSensorsViewSource.Filter += adc.DetectedSensorsViewSource_Filter;
			}
		}

		private static void OnDetectedTMIBsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectControl adc = (AutoDetectControl)source;

			if (adc.DetectedTMIBsViewSource == null)
				return;
			// There is no TMIB filter to detach, so the new value, null included, is assigned
			// directly.
			adc.DetectedTMIBsViewSource.Source = args.NewValue;
		}

		private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e)
		{
			// Items arrive as KeyValuePair because the view's source is the dictionary itself; a
			// source of any other item type would make this cast throw.
			KeyValuePair<UInt32, DetectedSensor> kvp = (KeyValuePair<UInt32, DetectedSensor>)e.Item;

			// A CollectionViewSource does not re-filter when an item's AssignedTMIB changes, so
			// RefreshFilter must be called to hide a sensor once it gets one.
			e.Accepted = kvp.Value.AssignedTMIB == Guid.Empty;
		}

		private void OnSensorSelection(object source, RoutedDeviceSelectionEventArgs<DetectedSensor, SensorSettings> args)
		{
			if (DetectedSensors == null)
				return;

			// A null selection maps to Int32.MinValue; for example a Device with Key 7 gives key 7
			// and its HMIName, while the -1 entries or null give an empty name.
			Int32 assignedKey = args.Device?.Key ?? Int32.MinValue;
			String assignedName = assignedKey >= 0 && args.Device != null ? args.Device.HMIName : String.Empty;

			DetectedSensor alreadyAssigned = DetectedSensors.Values.FirstOrDefault(s => s.Key == assignedKey);

			// Math.Max folds Int32.MinValue and any other negative key to -1, so "nothing chosen"
			// is always stored as -1.
			args.DetectedDevice.AssignedSensorKey = Math.Max(assignedKey, -1);
			args.DetectedDevice.Name = assignedName;

			// The previous holder of this key is found by its Key, and it is cleared only when it
			// is a different object from the device just updated.
			if (alreadyAssigned != null && alreadyAssigned != args.DetectedDevice)
			{
				alreadyAssigned.Key = -1;
				alreadyAssigned.Name = String.Empty;
			}

			// Marking the event handled stops it from routing further once the assignment is
			// written.
			args.Handled = true;
		}

		private void OnTMIBSelection(object source, RoutedDeviceSelectionEventArgs<DetectedTMIB, TMIBSettings> args)
		{
			if (DetectedTMIBs == null)
				return;

			Int32 assignedKey = args.Device?.Key ?? Int32.MinValue;
			// A name is copied only for keys of 48 or more; for example key 50 keeps its HMIName,
			// while key 30 is stored with an empty name.
			String assignedName = assignedKey >= 48 && args.Device != null ? args.Device.HMIName : String.Empty;

			DetectedTMIB alreadyAssigned = DetectedTMIBs.Values.FirstOrDefault(s => s.Key == assignedKey);

			args.DetectedDevice.Key = Math.Max(assignedKey, -1);
			args.DetectedDevice.Name = assignedName;
			if(AllowCreateDevices == false)
			{
				// Without device creation, a TMIB left at -1 cannot become a new device, so it is
				// excluded from planning, and any real key includes it.
				args.DetectedDevice.UseForPlanning = args.DetectedDevice.Key != -1;
			}
			
			// As with sensors, the first other TMIB already carrying this key is reset to -1 with
			// an empty name.
			if (alreadyAssigned != null && alreadyAssigned != args.DetectedDevice)
			{
				alreadyAssigned.Key = -1;
				alreadyAssigned.Name = String.Empty;
			}

			args.Handled = true;
		}

		public event RoutedEventHandler NeedsFilterRefresh
		{
			add { AddHandler(NeedsFilterRefreshEvent, value); }
			remove { RemoveHandler(NeedsFilterRefreshEvent, value); }
		}

		/// <summary>
		/// The Tunnel strategy delivers the event to ancestor handlers first, on its way down to
		/// this control as the source.
		/// </summary>
		public static readonly RoutedEvent NeedsFilterRefreshEvent
			= EventManager.RegisterRoutedEvent("NeedsFilterRefresh", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(AutoDetectControl));
		/// <summary>
		/// Refreshes the sensor view so the filter runs again over the current items, then raises
		/// NeedsFilterRefresh; both null checks cover calls made while the control is unloaded.
		/// </summary>
		public void RefreshFilter()
		{
			if (IsDetectionComplete == true)
				return;
			DetectedSensorsViewSource?.View?.Refresh();
			RaiseEvent(new RoutedEventArgs(NeedsFilterRefreshEvent, this));
		}
	}
}
