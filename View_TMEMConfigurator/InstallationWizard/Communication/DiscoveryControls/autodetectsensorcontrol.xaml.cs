/*
 * Shows one detected sensor with a combo box for choosing the sensor setting it maps to, and
 * reports each choice through the bubbling Selection event. The shown selection follows
 * DetectedSensor.Key. UpdateSelection runs when DetectedSensor or Sensors is replaced, and it is
 * queued on the dispatcher whenever the wrapper's Key changes. The isUpdatingSelection flag keeps
 * these programmatic selections apart from user changes, and only user changes set
 * IsManualSelection.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.CustomControlResources;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
	/// <summary>
	/// Interaktionslogik für AutoDetectSensorControl.xaml
	/// </summary>
	public partial class AutoDetectSensorControl : UserControl
	{
		public SensorTestProtocolWrapper DetectedSensor
		{
			get { return (SensorTestProtocolWrapper)GetValue(DetectedSensorProperty); }
			set { SetValue(DetectedSensorProperty, value); }
		}
		public static readonly DependencyProperty DetectedSensorProperty = DependencyProperty.Register(nameof(DetectedSensor), typeof(SensorTestProtocolWrapper), typeof(AutoDetectSensorControl), new PropertyMetadata(null, OnDetectedSensorDependencyPropertyChanged));

		private static void OnDetectedSensorDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectSensorControl control = source as AutoDetectSensorControl;
			// The PropertyChanged subscription moves from the old wrapper to the new one, so a
			// replaced wrapper no longer drives this control.
			if (args.OldValue != null) (args.OldValue as SensorTestProtocolWrapper).PropertyChanged -= control.Wrapper_PropertyChanged;
			if (args.NewValue != null) (args.NewValue as SensorTestProtocolWrapper).PropertyChanged += control.Wrapper_PropertyChanged;
			control.UpdateSelection();
		}
		private void Wrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (SmartFrame.Basic.EventHelper.IsProperty(e, nameof(DetectedSensor.Key)))
			{

				// This is queued rather than run inline, so the selection is updated after the
				// code that changed Key has returned, not in the middle of it.
				Dispatcher.BeginInvoke(new Action(() => UpdateSelection()));
			}
		}

		public ObservableDictionary<int, SensorSettings> Sensors
		{
			get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); }
			set { SetValue(SensorsProperty, value); }
		}
		public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register(nameof(Sensors), typeof(ObservableDictionary<int, SensorSettings>), typeof(AutoDetectSensorControl), new PropertyMetadata(null, OnSensorsDependencyPropertyChanged));
		private static void OnSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			AutoDetectSensorControl control = source as AutoDetectSensorControl;
			control.UpdateSelection();
		}

		public KeyValuePair<int, SensorSettings> SelectedSensor
		{
			get { return (KeyValuePair<int, SensorSettings>)GetValue(SelectedSensorProperty); }
			set { SetValue(SelectedSensorProperty, value); }
		}
		public static readonly DependencyProperty SelectedSensorProperty = DependencyProperty.Register(nameof(SelectedSensor), typeof(KeyValuePair<int, SensorSettings>), typeof(AutoDetectSensorControl), new PropertyMetadata(default(KeyValuePair<int, SensorSettings>)));

		public bool IsNestedInTMIB
		{
			get { return (bool)GetValue(IsNestedInTMIBProperty); }
			set { SetValue(IsNestedInTMIBProperty, value); }
		}
		public static readonly DependencyProperty IsNestedInTMIBProperty = DependencyProperty.Register(nameof(IsNestedInTMIB), typeof(bool), typeof(AutoDetectSensorControl), new PropertyMetadata(false));

		public static readonly RoutedEvent SelectionEvent = EventManager.RegisterRoutedEvent(nameof(Selection), RoutingStrategy.Bubble, typeof(RoutedDeviceSelectionEventHandler<SensorTestProtocolWrapper, SensorSettings>), typeof(AutoDetectSensorControl));
		// Provide CLR accessors for the event
		public event RoutedDeviceSelectionEventHandler<SensorTestProtocolWrapper, SensorSettings> Selection { add { AddHandler(SelectionEvent, value); } remove { RemoveHandler(SelectionEvent, value); } }

		public AutoDetectSensorControl()
		{
			InitializeComponent();
		}

		#region Events
		/// <summary>
		/// True only while UpdateSelection sets the selection; a finally block resets it even if
		/// that step throws.
		/// </summary>
		private bool isUpdatingSelection;

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a change away from an existing selection counts as manual. A first selection
			// with nothing removed, or one made by UpdateSelection, does not.
			if (e.RemovedItems.Count > 0 && !isUpdatingSelection) DetectedSensor.IsManualSelection = true;
			// This is raised for programmatic selections as well, so listeners also receive the
			// outcome of UpdateSelection.
			RaiseSelectionEvent();
		}
		private void OnToolTipOpening(object sender, ToolTipEventArgs e)
		{
			Label lbl = e.OriginalSource as Label;
			if (lbl != null)
			{
				// The text is built each time the tooltip opens, so it reflects the detection
				// state at that moment.
				lbl.ToolTip = string.Format(Properties.Resources.str_FetchingRequiredParameter, DetectedSensor.GetIncompleteDetectionString(false, false));
			}
		}
		#endregion Events

		private void RaiseSelectionEvent()
		{
			// The -1 placeholder is sent as no device, which OnSensorSelection turns back into key
			// -1 with an empty name. The default pair before any selection has key 0 and a null
			// value, so it also sends null.
			SensorSettings selectedSensor = SelectedSensor.Key != -1 ? SelectedSensor.Value : null;
			RoutedDeviceSelectionEventArgs<SensorTestProtocolWrapper, SensorSettings> routedEventArgs = new RoutedDeviceSelectionEventArgs<SensorTestProtocolWrapper, SensorSettings>(SelectionEvent, this, DetectedSensor, selectedSensor);
			RaiseEvent(routedEventArgs);
		}

		private void UpdateSelection()
		{
			if (Sensors == null || DetectedSensor == null) return;

			KeyValuePair<int, SensorSettings>? sensor = null;
			// Only a key that exists in Sensors is selected by value. Otherwise, for example key 7
			// with no such setting, the combo box falls back to its first item.
			if (Sensors.ContainsKey(DetectedSensor.Key))
			{
				 sensor = Sensors.FirstOrDefault(a => a.Key == DetectedSensor.Key);
			}

			isUpdatingSelection = true;
			try
			{
				if (sensor != null)
				{
					SelectedSensor = sensor.Value;
				}
				else
				{
					cbAssignedSensors.SelectedIndex = 0;
				}
			}
			finally
			{
				isUpdatingSelection = false;
			}
		}
	}
}
