/*
 * A WPF user control that exposes a bindable detected sensor value for its XAML layout to display.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
	public partial class DetectedVsActualValueSensorControl : UserControl
	{
		public DetectedVsActualValueSensorControl()
		{
			this.InitializeComponent();
		}

		public SensorTestProtocolWrapper DetectedSensor
		{
			// The getter and setter only forward to the dependency property, so bindings and
			// styles must target that property.
			get { return (SensorTestProtocolWrapper)GetValue(DetectedSensorProperty); }
			set { SetValue(DetectedSensorProperty, value); }
	}

		/// <summary>
		/// The default is null, so no sensor is shown until one is set or bound.
		/// </summary>
		public static readonly DependencyProperty DetectedSensorProperty =
			DependencyProperty.Register("DetectedSensor", typeof(SensorTestProtocolWrapper), typeof(DetectedVsActualValueSensorControl), new PropertyMetadata(null));
	}
}
