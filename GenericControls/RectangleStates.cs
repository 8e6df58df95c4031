/*
 * Lists every state a MultiStateRectangle can be asked to show, and each variant maps only some of
 * them to a brush and tooltip text. Members take implicit values counting up from zero, so OK is
 * the enum's default value.
 */
using System;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Type for the Multistate label 
    /// </summary>
    public enum RectangleStates
    {
        OK,
        OK_FLAG,
        ERROR,
        NOT_OK,
        TMIB_NUMBER_SENSORS_ERROR,
        TMIB_NUMBER_SENSORS_MATCH,
        TMIB_NUMBER_SENSORS_NOT_RECEIVED,
        NO_FLAG_RECEIVED,
        ERROR_FLAG_NOT_SET,
        ERROR_FLAG_SET,
        ERROR_FLAG_NOT_RECEIVED,
        INTERFERENCE_FLAG_NOT_SET,
        INTERFERENCE_FLAG_SET,
        INTERFERENCE_FLAG_NOT_RECEIVED,
        NOT_AVAILABLE,
        DR_SETTINGS_MATCH,
        DR_SETTINGS_NOTMATCH,
        DR_SETTINGS_NOTRECEIVED,
        DR_STOP,
        DR_SAVE,
        DR_PLAY,
        DR_ERROR,
        DR_DELETE
    }
}
