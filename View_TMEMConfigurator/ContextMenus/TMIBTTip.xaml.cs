/*
 * Builds tooltip content for one TMIB, filled once in the constructor from its settings and the
 * shared sensor dictionary. The name, client ID, addresses and serial are set directly. Sensor
 * names fill up to eight fixed boxes in list order.
 */
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    public partial class TMIBTTip : UserControl
    {
        public TMIBTTip(TMIBSettings ts, ObservableDictionary<int, SensorSettings> Sensors)
        {
            this.InitializeComponent();

            this.txtName.Text = ts.HMIName;
            // A client ID of zero hides the ID line instead of showing zeros.
            if (ts.ClientID != 0)
            {
                this.txtClientID.Text = string.Format("ID: 0x{0:X08}", ts.ClientID);
            }
            else
            {
                this.txtClientID.Visibility = Visibility.Hidden;
            }
            this.txtIP.Text = string.Format("{0}/{1}", ts.NetworkAddress.ToString(), ts.Path);
            this.txtSDLDIP.Text = ts.SDLCNetworkSDLCIP.ToString();
            this.txtSN.Text = "0x" + ts.SerialNumberAsUint.ToString("X").ToUpper();
            // With an empty sensor list, the "none" label stays visible and every sensor box keeps
            // its XAML state.
            if (ts.Sensors.Count != 0)
            {
                this.lbNone.Visibility = Visibility.Hidden;
                for (int i = 0; i < 8; i++)
                {
                    TextBox sensTxt = getTextBox(i);
                    if (sensTxt == null)
                    {
                        break;
                    }
                    string text = this.getSensorName(ts, i, Sensors);
                    // An unknown sensor key leaves its box untouched, so boxes line up with list
                    // positions and gaps can appear.
                    if (text != null)
                    {
                        sensTxt.Text = text;
                        sensTxt.Visibility = Visibility.Visible;
                        sensTxt.MaxWidth = 210;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null past the end of the TMIB's sensor list or when the key is missing from the
        /// dictionary.
        /// </summary>
        private string getSensorName(TMIBSettings ts, int i, ObservableDictionary<int, SensorSettings> Sensors)
        {
            if (i >= ts.Sensors.Count)
            {
                return null;
            }
            if (!Sensors.ContainsKey(ts.Sensors[i]))
            {
                return null;
            }
            return Sensors[ts.Sensors[i]].HMIName;
        }

        /// <summary>
        /// Maps positions 0 to 7 to the fixed boxes; null for anything else stops the caller's
        /// loop.
        /// </summary>
        private TextBox getTextBox(int i)
        {
            switch (i)
            {
                case 0: return txtSensor1;
                case 1: return txtSensor2;
                case 2: return txtSensor3;
                case 3: return txtSensor4;
                case 4: return txtSensor5;
                case 5: return txtSensor6;
                case 6: return txtSensor7;
                case 7: return txtSensor8;
                default: return null;
            }
        }
    }
}
