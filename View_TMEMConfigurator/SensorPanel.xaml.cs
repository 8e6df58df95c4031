/*
 * Lists the detected sensors that are not yet assigned to any TMIB. The panel builds its own
 * CollectionViewSource with a sort in the constructor. Assigning DetectedSensors through the CLR
 * setter points that view source at the dictionary and attaches a filter.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class SensorPanel : UserControl
	{
		public static readonly DependencyProperty DetectedSensorsProperty =
			DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, DetectedSensor>), typeof(SensorPanel), new PropertyMetadata(null));

		public static readonly DependencyProperty SensorViewSourceProperty =
			DependencyProperty.Register("SensorViewSource", typeof(CollectionViewSource), typeof(SensorPanel), new PropertyMetadata(null));

		public ObservableDictionary<uint, DetectedSensor> DetectedSensors
		{
			get => (ObservableDictionary<uint, DetectedSensor>)GetValue(DetectedSensorsProperty);
			set
			{
				// Source is cleared and the filter detached before the new value is stored, so the
				// handler is never attached twice and a null value leaves the view empty.
				SensorViewSource.Source = null;
				SensorViewSource.Filter -= OnSensorSourceFilter;
				SetValue(DetectedSensorsProperty, value);
				if (value != null)
				{
					// The filter is attached before Source is set, so the view built for the new
					// dictionary is filtered as soon as it exists.
					SensorViewSource.Filter += OnSensorSourceFilter;
					SensorViewSource.Source = value;
				}
			}
		}

		public CollectionViewSource SensorViewSource
		{
			get => (CollectionViewSource)GetValue(SensorViewSourceProperty);
			set => SetValue(SensorViewSourceProperty, value);
		}

		public SensorPanel()
		{
			InitializeComponent();

			SensorViewSource = new CollectionViewSource();
			SensorViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
		}

		private void OnSensorSourceFilter(object sender, FilterEventArgs e)
		{
			var sensor = (KeyValuePair<uint, DetectedSensor>)e.Item;
			// Each item is a dictionary entry. A sensor whose AssignedTMIB is Guid.Empty is shown;
			// one holding any other GUID is hidden.
			e.Accepted = (sensor.Value.AssignedTMIB == Guid.Empty);
		}
	}
}
