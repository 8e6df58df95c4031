/*
 * Code-behind for a control that shows one DetectedSensor, held in a dependency property with a
 * null default and no change callback.
 */
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    /// <summary>
    /// Interaction logic for DetectedVsActualValueSensorControl.xaml
    /// </summary>
    public partial class DetectedVsActualValueSensorControl : UserControl
    {
        #region DetectedSensor
        /// <summary>
        /// Stays null until a parent assigns or binds a sensor.
        /// </summary>
        public static readonly DependencyProperty DetectedSensorProperty =
            DependencyProperty.Register("DetectedSensor", typeof(DetectedSensor),
              typeof(DetectedVsActualValueSensorControl), new PropertyMetadata(null));
        public DetectedSensor DetectedSensor
        {
            get { return (DetectedSensor)GetValue(DetectedSensorProperty); }
            set
            {
                SetValue(DetectedSensorProperty, value);
            }
        }
        #endregion
        public DetectedVsActualValueSensorControl()
        {
            InitializeComponent();
        }
    }
}
