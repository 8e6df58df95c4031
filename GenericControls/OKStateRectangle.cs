/*
 * Three rectangle variants each add their own state-to-appearance entries to the per-instance
 * States dictionary. The MultiStateRectangle constructor runs first, creates that dictionary and
 * puts only NOT_AVAILABLE in it. When CurrentState changes, the matching entry's brush becomes the
 * rectangle's background and its text becomes the tooltip. A state with no entry in a variant's
 * table is ignored, so the previous look stays.
 */
using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateRectangle
    /// </summary>
    public class OKStateRectangle : MultiStateRectangle
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public OKStateRectangle()
            :base()
        {
            // Dictionary.Add throws on a key that already exists, so NOT_AVAILABLE, already added
            // by the base constructor, must not be added again in any variant.
            States.Add(RectangleStates.OK, new LabelStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen));
            States.Add(RectangleStates.NOT_OK, new LabelStateWrapper(Properties.Resources.str_LabelState_NotOK, Brushes.Red));
        }
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateRectangle
    /// </summary>
    public class FlagsStateRectangle : MultiStateRectangle
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FlagsStateRectangle()
            : base()
        {
            // OK and OK_FLAG carry the same text and brush, so the rectangle looks identical in
            // either state.
            States.Add(RectangleStates.OK, new LabelStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen));
            States.Add(RectangleStates.OK_FLAG, new LabelStateWrapper(Properties.Resources.str_LabelState_OK, Brushes.LightGreen));
            // States for flags that are missing or not set use light gray, the same brush as
            // NOT_AVAILABLE; only set flags and errors turn red.
            States.Add(RectangleStates.NO_FLAG_RECEIVED, new LabelStateWrapper(Properties.Resources.str_LabelState_NoFlagsReceived, Brushes.LightGray));
            States.Add(RectangleStates.ERROR_FLAG_SET, new LabelStateWrapper(Properties.Resources.str_LabelState_ErrorFlagSet, Brushes.Red));
            States.Add(RectangleStates.ERROR_FLAG_NOT_SET, new LabelStateWrapper(Properties.Resources.str_LabelState_ErrorFlagNotSet, Brushes.LightGray));
            States.Add(RectangleStates.ERROR_FLAG_NOT_RECEIVED, new LabelStateWrapper(Properties.Resources.str_LabelState_ErrorFlagNotReceived, Brushes.LightGray));
            States.Add(RectangleStates.INTERFERENCE_FLAG_SET, new LabelStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagSet, Brushes.Red));
            States.Add(RectangleStates.INTERFERENCE_FLAG_NOT_SET, new LabelStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagNotSet, Brushes.LightGray));
            States.Add(RectangleStates.INTERFERENCE_FLAG_NOT_RECEIVED, new LabelStateWrapper(Properties.Resources.str_LabelState_InterferenceFlagNotReceived, Brushes.LightGray));
            States.Add(RectangleStates.ERROR, new LabelStateWrapper(Properties.Resources.str_LabelState_Error, Brushes.Red));
            // The three sensor-count states follow the same scheme: red on error, light green on
            // match, light gray when not received.
            States.Add(RectangleStates.TMIB_NUMBER_SENSORS_ERROR, new LabelStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorError, Brushes.Red));
            States.Add(RectangleStates.TMIB_NUMBER_SENSORS_MATCH, new LabelStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorMatch, Brushes.LightGreen));
            States.Add(RectangleStates.TMIB_NUMBER_SENSORS_NOT_RECEIVED, new LabelStateWrapper(Properties.Resources.str_LabelState_TMIBNumberSensorNotReceived, Brushes.LightGray));
        }
    }

    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MultiStateRectangle
    /// </summary>
    public class DataRecorderStateRectangle : MultiStateRectangle
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DataRecorderStateRectangle()
            : base()
        {
            // This table has no OK or NOT_OK entry, so setting either one, or any flag state,
            // leaves the last shown appearance in place.
            States.Add(RectangleStates.DR_SETTINGS_MATCH, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_SettingsMatch, Brushes.LightGreen));
            States.Add(RectangleStates.DR_SETTINGS_NOTMATCH, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_SettingsMatchNot, Brushes.Red));
            // Here a missing value is shown in orange, unlike the light gray used for missing
            // flags above.
            States.Add(RectangleStates.DR_SETTINGS_NOTRECEIVED, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_NotReceived, Brushes.Orange));
            // Stop, save, play and delete all show light green; only DR_ERROR and
            // DR_SETTINGS_NOTMATCH are red.
            States.Add(RectangleStates.DR_STOP, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_Stop, Brushes.LightGreen));
            States.Add(RectangleStates.DR_SAVE, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_Save, Brushes.LightGreen));
            States.Add(RectangleStates.DR_PLAY, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_Play, Brushes.LightGreen));
            States.Add(RectangleStates.DR_ERROR, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_Error, Brushes.Red));
            States.Add(RectangleStates.DR_DELETE, new LabelStateWrapper(Properties.Resources.str_LabelState_DR_Delete, Brushes.LightGreen));
        }
    }
}
