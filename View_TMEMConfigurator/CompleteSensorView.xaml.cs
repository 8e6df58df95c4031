/*
 * User control for one sensor, bound to the entry at the given key in the master view's TISF
 * sensor settings. It shows a selection highlight, rectangle1, which a left-click toggles and a
 * right-click only turns on; uncheck hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for CompleteSensorView.xaml
    /// </summary>
    public partial class completeSensorView : UserControl
    {


        SensorPanel m_sensorPanel;
        View_TMEMConfigurator Master;



        public completeSensorView(SensorPanel sensorPanel, int key, View_TMEMConfigurator Master)
        {
            this.Master = Master;
            m_sensorPanel = sensorPanel;
            // The data context is set before InitializeComponent, so the XAML bindings resolve
            // against this sensor entry as they are created.
            this.DataContext = Master.settings.TISF.Sensors[key];

            InitializeComponent();
            init(key);
        }

        protected void init(int key)
        {

        }

        private void grid_mouseDown(object sender, MouseButtonEventArgs e)
        {

            if (rectangle1.Visibility != System.Windows.Visibility.Visible)
            {
                rectangle1.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                uncheck();
            }

            
        }
        private void grid_mouseRightDown(object sender, MouseButtonEventArgs e)
        {

            if (rectangle1.Visibility != System.Windows.Visibility.Visible)
            {
                rectangle1.Visibility = System.Windows.Visibility.Visible;
            }

        }

        public void uncheck()
        {
              // Hidden rather than Collapsed keeps the rectangle's layout space, so the control's
              // size stays the same when selection toggles.
              rectangle1.Visibility = System.Windows.Visibility.Hidden;
        }

    }



}
