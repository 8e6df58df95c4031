/*
 * Defines a rectangle state control whose state type is FlagStates, tying each listed value to a
 * display label and a brush through a static table. The static constructor builds that table once,
 * before the first instance is created, so every instance reads the same shared States dictionary
 * rather than building its own. Each instance constructor then sets a fixed corner radius. State
 * changes go through setToState, which here only hands the state to the base class.
 */
using SmartFrame.WPF.Controls.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// This is the control which is used to display different states of a flag
    /// </summary>
    public class FlagStateControl : RectangleStateControl<FlagStateControl.FlagStates>
    {
        /// <summary>
        /// Static constructor where the values of the control are defined
        /// </summary>
        static FlagStateControl()
        {
            // A fresh dictionary is assigned before any Add call, so the entries below are the
            // whole table for this type; Dictionary.Add throws ArgumentException on a repeated
            // key, so each enum value may be added at most once.
            States = new Dictionary<FlagStates, MultiStateWrapper>();
            // NOT_AVAILABLE uses a literal text instead of a resource string, so its label stays
            // the same whatever culture the resources resolve to.
            States.Add(FlagStates.NOT_AVAILABLE, new MultiStateWrapper("N/A", Brushes.LightGray));
            States.Add(FlagStates.OK, new MultiStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen));
            // OK_FLAG reuses the label and brush of OK, so a control in either state looks
            // identical.
            States.Add(FlagStates.OK_FLAG, new MultiStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen));
            States.Add(FlagStates.NO_FLAG_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_NoFlagsReceived, Brushes.LightGray));
            // The NOT_SET entries of the error, interference, blind and rain flags use Gray, while
            // their NOT_RECEIVED entries use LightGray, keeping "reported clear" visually apart
            // from "no data".
            States.Add(FlagStates.ERROR_FLAG_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_ErrorFlagSet, Brushes.Red));
            States.Add(FlagStates.ERROR_FLAG_NOT_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_ErrorFlagNotSet, Brushes.Gray));
            States.Add(FlagStates.ERROR_FLAG_NOT_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_ErrorFlagNotReceived, Brushes.LightGray));
            States.Add(FlagStates.INTERFERENCE_FLAG_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagSet, Brushes.Red));
            States.Add(FlagStates.INTERFERENCE_FLAG_NOT_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagNotSet, Brushes.Gray));
            States.Add(FlagStates.INTERFERENCE_FLAG_NOT_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagNotReceived, Brushes.LightGray));
            States.Add(FlagStates.ERROR, new MultiStateWrapper(Properties.Resources.str_LabelState_Error, Brushes.Red));
            States.Add(FlagStates.TMIB_NUMBER_SENSORS_ERROR, new MultiStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorError, Brushes.Red));
            States.Add(FlagStates.TMIB_NUMBER_SENSORS_MATCH, new MultiStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorMatch, Brushes.LightGreen));
            States.Add(FlagStates.TMIB_NUMBER_SENSORS_NOT_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorNotReceived, Brushes.LightGray));
            States.Add(FlagStates.BLIND_FLAG_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_BlindFlagSet, Brushes.Red));
            States.Add(FlagStates.BLIND_FLAG_NOT_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_BlindFlagNotSet, Brushes.Gray));
            States.Add(FlagStates.BLIND_FLAG_NOT_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_BlindFlagNotReceived, Brushes.LightGray));
            States.Add(FlagStates.RAIN_FLAG_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_RainFlagSet, Brushes.Red));
            States.Add(FlagStates.RAIN_FLAG_NOT_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_RainFlagNotSet, Brushes.Gray));
            States.Add(FlagStates.RAIN_FLAG_NOT_RECEIVED, new MultiStateWrapper(Properties.Resources.str_LabelState_RainFlagNotReceived, Brushes.LightGray));
            States.Add(FlagStates.OBJECTS_ON, new MultiStateWrapper(Properties.Resources.str_LabelState_ObjectTrackingON, Brushes.LimeGreen));
            States.Add(FlagStates.OBJECTS_OFF, new MultiStateWrapper(Properties.Resources.str_LabelState_ObjectTrackingOFF, Brushes.DarkOrange));
            States.Add(FlagStates.OBJECTS_NOT_AVAILABLE, new MultiStateWrapper(Properties.Resources.str_LabelState_ObjectTrackingNA, Brushes.LightGray));
            // An empty label on a Transparent brush makes this state show nothing visible.
            States.Add(FlagStates.FLAG_NOT_DEFINED, new MultiStateWrapper(string.Empty, Brushes.Transparent));
            States.Add(FlagStates.OK_ALL_FLAGS, new MultiStateWrapper(Properties.Resources.str_LabelState_AllOK, Brushes.LimeGreen));
            // Orange here is a different brush from the DarkOrange used for OBJECTS_OFF.
            States.Add(FlagStates.AMBIGUOUS_FLAG_SET, new MultiStateWrapper(Properties.Resources.str_LabelState_Ambiguous, Brushes.Orange));


        }

        /// <summary>
        /// Generic constructor
        /// </summary>
        public FlagStateControl()
        {
            // A fixed radius of 5 applies to all four corners of every instance.
            Radius = new CornerRadius(5);
        }

        /// <summary>
        /// This method is overrided to do nothing for this type of control, since just the border is colored.
        /// </summary>
        /// <param name="state"></param>
        protected override void setToState(FlagStates state)
        {
            // Keeping the base call preserves whatever the base class does for a state change,
            // such as applying the table's brush; removing it would leave that work undone.
            base.setToState(state);
            // nothing to be set, it only changes the color of the border
        }

        /// <summary>
        /// Differents states that this control can handle
        /// </summary>
        public enum FlagStates
        {
            /// <summary>
            /// Members take implicit values counting up from 0, so NOT_AVAILABLE is 0 and is also
            /// default(FlagStates); inserting a member anywhere but the end shifts the numeric
            /// value of every later member, which matters wherever these values are stored or
            /// compared as integers.
            /// </summary>
            NOT_AVAILABLE,
            OK,
            /// <summary>
            /// NOT_OK gets no entry in the static table.
            /// </summary>
            NOT_OK,
            OK_FLAG,
            NO_FLAG_RECEIVED,
            ERROR_FLAG_SET,
            ERROR_FLAG_NOT_SET,
            ERROR_FLAG_NOT_RECEIVED,
            INTERFERENCE_FLAG_SET,
            INTERFERENCE_FLAG_NOT_SET,
            INTERFERENCE_FLAG_NOT_RECEIVED,
            ERROR,
            TMIB_NUMBER_SENSORS_ERROR,
            TMIB_NUMBER_SENSORS_MATCH,
            TMIB_NUMBER_SENSORS_NOT_RECEIVED,
            BLIND_FLAG_SET,
            BLIND_FLAG_NOT_SET,
            BLIND_FLAG_NOT_RECEIVED,
            RAIN_FLAG_SET,
            RAIN_FLAG_NOT_SET,
            RAIN_FLAG_NOT_RECEIVED,
            OBJECTS_ON,
            OBJECTS_OFF,
            OBJECTS_NOT_AVAILABLE,
            FLAG_NOT_DEFINED,
            OK_ALL_FLAGS,
            AMBIGUOUS_FLAG_SET,
            // States the TMEM configurator shows.
            ATTENTION, DOWN, IDLE, STANDBY, FLAG_YELLOW, RAIN_YELLOW, TRACKING_OFF, TRACKING_SHORTOFF,
            /// <summary>
            /// Identifiers are case-sensitive, so True and False are plain enum members distinct
            /// from the bool literals, and Solid and LightGreen are unrelated to the Brushes
            /// members of the same names; none of the values on this line or the line above gets an
            /// entry in the static table.
            /// </summary>
            Indeterminate, True, False, Solid, LightGreen,
        }
    }
}
