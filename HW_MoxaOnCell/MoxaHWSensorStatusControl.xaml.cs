/*
 * Code-behind for a WPF control that shows one sensor's status: connection state, sensor and
 * co-processor IDs, serial number, and the data rates of the sensor and its co-processor, each
 * held in a dependency property for XAML binding.
 */
using System.Windows;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    /// <summary>
    /// Interaction logic for MoxaHWSensorStatusControl.xaml
    /// </summary>
    public partial class MoxaHWSensorStatusControl
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(ConnectionState), typeof(MoxaHWSensorStatusControl), new PropertyMetadata(default(ConnectionState)));
        public static readonly DependencyProperty SensorIDProperty = DependencyProperty.Register("SensorID", typeof(int), typeof(MoxaHWSensorStatusControl), new PropertyMetadata(0));
        public static readonly DependencyProperty CoProcessorIDProperty = DependencyProperty.Register("CoProcessorID", typeof(int), typeof(MoxaHWSensorStatusControl), new PropertyMetadata(0));
        /// <summary>
        /// The uint and float defaults are cast because WPF rejects a default whose type differs
        /// from the registered one, and an uncast 0 is an int.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty = DependencyProperty.Register("SerialNumber", typeof(uint), typeof(MoxaHWSensorStatusControl), new PropertyMetadata((uint)0));
        public static readonly DependencyProperty DataRateProperty = DependencyProperty.Register("DataRate", typeof(float), typeof(MoxaHWSensorStatusControl), new PropertyMetadata((float)0));
        public static readonly DependencyProperty DataRateCoProcessorProperty = DependencyProperty.Register("DataRateCoProcessor", typeof(float), typeof(MoxaHWSensorStatusControl), new PropertyMetadata((float)0));

        /// <summary>
        /// These wrappers only cast the GetValue results; bindings set the dependency properties
        /// without passing through them.
        /// </summary>
        public ConnectionState State { get => (ConnectionState)GetValue(StateProperty); set { SetValue(StateProperty, value); } }
        public int SensorID { get => (int)GetValue(SensorIDProperty); set { SetValue(SensorIDProperty, value); } }
        public int CoProcessorID { get => (int)GetValue(CoProcessorIDProperty); set { SetValue(CoProcessorIDProperty, value); } }
        public uint SerialNumber { get => (uint)GetValue(SerialNumberProperty); set { SetValue(SerialNumberProperty, value); } }
        public float DataRate { get => (float)GetValue(DataRateProperty); set { SetValue(DataRateProperty, value); } }
        public float DataRateCoProcessor { get => (float)GetValue(DataRateCoProcessorProperty); set { SetValue(DataRateCoProcessorProperty, value); } }

        /// <summary>
        /// The constructor only loads the XAML content, so every property starts at its registered
        /// default, for example SerialNumber 0.
        /// </summary>
        public MoxaHWSensorStatusControl()
        {
            InitializeComponent();
        }
    }
}
