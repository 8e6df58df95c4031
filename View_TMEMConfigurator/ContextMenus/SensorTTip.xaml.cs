/*
 * Fills a tooltip for one sensor once, in the constructor, from its settings: name, optional
 * display name, serial number, power level label, waveform and frequency band text, and HMI type.
 */
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for SensorTTip.xaml
    /// </summary>
    public partial class SensorTTip : UserControl
    {
        public SensorTTip(TISF.SensorSettings s)
        {
            InitializeComponent();

            lbName.Content = s.ToString();

            // The display name is hidden when it equals the ToString name. Hidden, unlike
            // Collapsed, keeps its layout space.
            if (s.ToString() != s.HMIName)
                txtName.Text = s.HMIName;
            else
                txtName.Visibility = System.Windows.Visibility.Hidden;

            txtSerialNb.Text = s.SerialNumber;

            // Exactly one power label shows: lb20 for HighPower, lb13 for every other selector
            // value.
            if (DBMSelection.HighPower == s.PowerSelector)
            {
                this.lb20.Visibility = System.Windows.Visibility.Visible;
                this.lb13.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.lb20.Visibility = System.Windows.Visibility.Hidden;
                this.lb13.Visibility = System.Windows.Visibility.Visible;
            }

            // Joins the waveform label and band with the text SensorFrequencyUtil.FI computes from
            // band, unit type, sensor type and sensor ID.
            lbfb.Content = $"{Properties.Resources.str_WaveForm}{s.FrequencyBand} ({Properties.Resources.str_FrequencyBand}{SensorFrequencyUtil.FI(s.FrequencyBand, s.UnitType, s.SensorType, s.SensorID)})";

            txtType.Text = SensorAddProxy.getHMIType(s.SensorType).ToString();
        }
    }
}
