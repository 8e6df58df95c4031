/*
 * Code-behind for the WPF view of one CAN channel: the ChannelData dependency property holds the
 * bound channel model, and double-clicking the state toggles that channel's identify flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.Basic;
using static SmartFrame.Basic.CommunicationUtils;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    public partial class CANHWStatusChannel
    {
        public static readonly DependencyProperty ChannelDataProperty = DependencyProperty.Register(nameof(ChannelData), typeof(CANHWStatusChannelData), typeof(CANHWStatusChannel));
        public CANHWStatusChannelData ChannelData
        {
            get => (CANHWStatusChannelData)GetValue(ChannelDataProperty);
            set => SetValue(ChannelDataProperty, value);
        }

        public CANHWStatusChannel()
        {
            InitializeComponent();
        }

        private void OnStateDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the channel cannot be identified; otherwise each double-click
            // flips IsIdentifying, which CANBase turns into an identify call.
            if(ChannelData.CanIdentifiyChannel)
            {
                ChannelData.IsIdentifying = !ChannelData.IsIdentifying;
            }
        }
    }
}
