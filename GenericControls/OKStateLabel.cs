using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel
    /// </summary>
    public class OKOnlyStateLabel : MultiStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static OKOnlyStateLabel()
        {
            // Writes into the dictionary shared by all label types; using the indexer replaces an
            // existing entry instead of throwing.
            States[LabelStates.OK] = new LabelStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen);
        }
        #endregion
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel.
    /// see OKOnlyStatelabel for details.
    /// </summary>
    public class OKStateLabel : OKOnlyStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static OKStateLabel()
        {
            // Adds NOT_OK on top of the OK entry from OKOnlyStateLabel.
            States[LabelStates.NOT_OK] = new LabelStateWrapper(Properties.Resources.str_LabelState_NotOK, Brushes.Red);
        }
        #endregion
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel.
    /// see OKOnlyStatelabel for details.
    /// </summary>
    public class AngleStateLabel : OKStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static AngleStateLabel()
        {
            // All four turn hints are shown in red, like NOT_OK.
            States[LabelStates.TURN_LEFT] = new LabelStateWrapper(Properties.Resources.str_LabelState_TurnLeft, Brushes.Red);
            States[LabelStates.TURN_RIGHT] = new LabelStateWrapper(Properties.Resources.str_LabelState_TurnRight, Brushes.Red);
            States[LabelStates.TURN_UP] = new LabelStateWrapper(Properties.Resources.str_LabelState_TurnUp, Brushes.Red);
            States[LabelStates.TURN_DOWN] = new LabelStateWrapper(Properties.Resources.str_LabelState_TurnDown, Brushes.Red);
        }
        #endregion
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel.
    /// see OKOnlyStatelabel for details.
    /// </summary>
    public class ElevationLabel : OKStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static ElevationLabel()
        {
            // Only the vertical move hints are added; TURN_* entries come from AngleStateLabel
            // only if that type has been initialized.
            States[LabelStates.MOVE_UP] = new LabelStateWrapper(Properties.Resources.str_LabelState_MoveUp, Brushes.Red);
            States[LabelStates.MOVE_DOWN] = new LabelStateWrapper(Properties.Resources.str_LabelState_MoveDown, Brushes.Red);
        }
        #endregion
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel.
    /// see OKOnlyStatelabel for details.
    /// </summary>
    public class CommunicationStateLabel : OKOnlyStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static CommunicationStateLabel()
        {
            // An error is shown in red; waiting, initializing and core-message states in orange;
            // suspended in dark orange.
            States[LabelStates.COMMUNICATION_ERROR] = new LabelStateWrapper(Properties.Resources.str_LabelState_Error, Brushes.Red);
            States[LabelStates.COMMUNICATION_NOMESSAGES] =
                new LabelStateWrapper(Properties.Resources.str_LabelState_WaitingForMessages, Brushes.Orange);
            States[LabelStates.COMMUNICATION_INIT] = new LabelStateWrapper(Properties.Resources.str_LabelState_InitConnection, Brushes.Orange);
            States[LabelStates.COMMUNICATION_SMARTCORE] =
                new LabelStateWrapper(Properties.Resources.str_LabelState_SmartcoreMessages, Brushes.Orange);
            States[LabelStates.COMMUNICATION_SUSPENDED] =
                new LabelStateWrapper(Properties.Resources.str_LabelState_Suspended, Brushes.DarkOrange);
        }
        #endregion
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateLabel.
    /// see OKOnlyStatelabel for details.
    /// </summary>
    public class DistanceStateLabel : OKOnlyStateLabel
    {
        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static DistanceStateLabel()
        {
            // All four range violations are shown in red.
            States[LabelStates.TOO_LONG] = new LabelStateWrapper(Properties.Resources.str_LabelState_TooLong, Brushes.Red);
            States[LabelStates.TOO_SHORT] = new LabelStateWrapper(Properties.Resources.str_LabelState_TooShort, Brushes.Red);
            States[LabelStates.TOO_HIGH] = new LabelStateWrapper(Properties.Resources.str_LabelState_TooHigh, Brushes.Red);
            States[LabelStates.TOO_LOW] = new LabelStateWrapper(Properties.Resources.str_LabelState_TooLow, Brushes.Red);
        }
        #endregion
    }
}
