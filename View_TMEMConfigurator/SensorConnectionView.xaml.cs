/*
 * UserControl that exposes one bindable DetectedSensor for its markup to display; the code-behind
 * only loads that markup.
 */
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class SensorConnectionView : UserControl
	{
		/// <summary>
		/// Registered with a null default and no change callback, so assigning it just stores the
		/// value.
		/// </summary>
		public static readonly DependencyProperty DetectedSensorProperty =
			DependencyProperty.Register(nameof(DetectedSensor), typeof(DetectedSensor), typeof(SensorConnectionView), new PropertyMetadata(null));

		public DetectedSensor DetectedSensor
		{
			get => (DetectedSensor)GetValue(DetectedSensorProperty);
			set => SetValue(DetectedSensorProperty, value);
		}

		public SensorConnectionView()
		{
			InitializeComponent();
		}
	}
}
