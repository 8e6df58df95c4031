/*
 * Holds the dictionaries of detected TMIBs and detected sensors as bindable dependency properties,
 * both defaulting to null, for the panel's markup. The code-behind adds no logic of its own beyond
 * loading that markup.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class TMIBPanel : UserControl
	{
		public static readonly DependencyProperty DetectedTMIBsProperty =
			DependencyProperty.Register("DetectedTMIBs", typeof(ObservableDictionary<uint, DetectedTMIB>), typeof(TMIBPanel), new PropertyMetadata(null));

		/// <summary>
		/// Neither property has a change callback, so replacing a dictionary only stores the new
		/// reference.
		/// </summary>
		public static readonly DependencyProperty DetectedSensorsProperty =
			DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, DetectedSensor>), typeof(TMIBPanel), new PropertyMetadata(null));

		public ObservableDictionary<uint, DetectedTMIB> DetectedTMIBs
		{
			get => (ObservableDictionary<uint, DetectedTMIB>)GetValue(DetectedTMIBsProperty);
			set => SetValue(DetectedTMIBsProperty, value);
		}

		public ObservableDictionary<uint, DetectedSensor> DetectedSensors
		{
			get => (ObservableDictionary<uint, DetectedSensor>)GetValue(DetectedSensorsProperty);
			set => SetValue(DetectedSensorsProperty, value);
		}

		public TMIBPanel()
		{
			InitializeComponent();
		}
	}
}
