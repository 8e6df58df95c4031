using SmartFrame.WPF.Controls.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// This is the control which is used to indicate that connected devices are active
    /// </summary>
    public class ActiveCommunicationFlag : GenericFlagStateControl<ActiveCommunicationFlag.CommunicationStates>
    {
        /// <summary>
        /// Static constructor where the values of the control are defined
        /// </summary>
        static ActiveCommunicationFlag()
        {
            // The dictionary is rebuilt for this closed generic type, so it does not share entries
            // with FlagStateControl.
            States = new Dictionary<CommunicationStates, MultiStateWrapper>();
            // NOT_DEFINED is the enum's zero value and shows as a blank, transparent flag.
            States.Add(CommunicationStates.NOT_DEFINED, new MultiStateWrapper(string.Empty, Brushes.Transparent));
            States.Add(CommunicationStates.NO_DEVICE_CONNECTED, new MultiStateWrapper(Properties.Resources.str_LabelCommunicationState_None, Brushes.Red));
            States.Add(CommunicationStates.SOME_DEVICE_CONNECTED, new MultiStateWrapper(Properties.Resources.str_LabelCommunicationState_Some, Brushes.DarkOrange));
            States.Add(CommunicationStates.ALL_DEVICE_CONNECTED, new MultiStateWrapper(Properties.Resources.str_LabelCommunicationState_All, Brushes.LimeGreen));
        }

        /// <summary>
        /// Generic constructor
        /// </summary>
        public ActiveCommunicationFlag() { }

        /// <summary>
        /// Differents states that this control can handle
        /// </summary>
        public enum CommunicationStates
        {
            /// <summary>
            /// Every value here has an entry in States; a new value needs one added in the static
            /// constructor.
            /// </summary>
            NOT_DEFINED,
            NO_DEVICE_CONNECTED,
            SOME_DEVICE_CONNECTED,
            ALL_DEVICE_CONNECTED,
        }
    }
}
