/*
 * Shows one detected TMIB alongside the sensor dictionary. Setting DetectedTMIB moves this view's
 * PropertyChanged subscription from the old object to the new one and refreshes the image at once.
 * Later DetectedUnitType changes refresh it again. A filter method accepts only sensors assigned
 * to this TMIB's GUID.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class TMIBConnectionView : UserControl
	{
		public static readonly DependencyProperty DetectedTMIBProperty =
			DependencyProperty.Register(nameof(DetectedTMIB), typeof(DetectedTMIB), typeof(TMIBConnectionView), new PropertyMetadata(null, OnTMIBWrapperPropertyChanged));

		public static readonly DependencyProperty DetectedSensorsProperty =
			DependencyProperty.Register(nameof(DetectedSensors), typeof(ObservableDictionary<uint, DetectedSensor>), typeof(TMIBConnectionView), null);

		public DetectedTMIB DetectedTMIB
		{
			get => (DetectedTMIB)GetValue(DetectedTMIBProperty);
			set => SetValue(DetectedTMIBProperty, value);
		}

		public ObservableDictionary<uint, DetectedSensor> DetectedSensors
		{
			get => (ObservableDictionary<uint, DetectedSensor>)GetValue(DetectedSensorsProperty);
			set => SetValue(DetectedSensorsProperty, value);
		}

		public TMIBConnectionView()
		{
			InitializeComponent();
		}

		private static void OnTMIBWrapperPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			TMIBConnectionView tmibView = source as TMIBConnectionView;

			// Detaching from the previous TMIB stops its later changes from updating this view
			// after it has been replaced.
			if (args.OldValue != null)
			{
				(args.OldValue as DetectedTMIB).PropertyChanged -= tmibView.OnTMIBPropertyChanged;
			}

			if (args.NewValue != null)
			{
				(args.NewValue as DetectedTMIB).PropertyChanged += tmibView.OnTMIBPropertyChanged;
				// Called directly because the subscription only reports later changes, not the
				// unit type the new object already has.
				tmibView.UpdateImage();
			}
		}

		private void OnTMIBPropertyChanged(Object sender, PropertyChangedEventArgs args)
		{
			if (EventHelper.IsProperty(args, nameof(DetectedTMIB.DetectedUnitType)))
			{
				UpdateImage();
			}
		}

		private void UpdateImage()
		{
			// Only the ERC8MTS01 unit type is handled: it swaps in a bundled image and collapses
			// ErrorStateView, while any other type leaves both unchanged.
			if (DetectedTMIB.DetectedUnitType == UnitType.ERC8MTS01)
			{
				image3.Source = new BitmapImage(new Uri("pack://application:,,,/View_TMEMConfigurator;component/Resources/MOXA_48x48.png", UriKind.RelativeOrAbsolute));
				ErrorStateView.Visibility = Visibility.Collapsed;
			}
		}

		private void OnSensorSourceFilter(object sender, FilterEventArgs e)
		{
			var sensor = (KeyValuePair<uint, DetectedSensor>)e.Item;
			// For example, a sensor whose AssignedTMIB equals this view's DetectedTMIB.GUID is
			// accepted, while one holding Guid.Empty or another TMIB's GUID is rejected.
			e.Accepted = (sensor.Value.AssignedTMIB == DetectedTMIB.GUID);
		}
	}
}
