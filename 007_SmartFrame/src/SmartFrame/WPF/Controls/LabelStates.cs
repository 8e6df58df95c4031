using System;
using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Type for the Multistate label 
    /// </summary>
    public enum LabelStates
    {
        /// <summary>
        /// The member order fixes the numeric values; OK is 0, the enum default, but the
        /// CurrentState default is NOT_AVAILABLE.
        /// </summary>
        OK,
        NOT_OK,
        TURN_UP,
        TURN_DOWN,
        TURN_LEFT,
        TURN_RIGHT,
        MOVE_UP,
        MOVE_DOWN,
        NOT_AVAILABLE,
        COMMUNICATION_ERROR,
        COMMUNICATION_NOMESSAGES,
        COMMUNICATION_INIT,
        COMMUNICATION_SMARTCORE,
        COMMUNICATION_SUSPENDED,
        TOO_LONG,
        TOO_HIGH,
        TOO_SHORT,
        TOO_LOW
    }

    /// <summary>
    /// Wrapper fot the label text and the appearance
    /// </summary>
    public class LabelStateWrapper
    {
        /// <summary>
        /// Label text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Color
        /// </summary>
        public Brush Color { get; set; }

        /// <summary>
        /// Constructor with default values.
        /// </summary>
        public LabelStateWrapper()
            :this(Resources.str_LabelState_NA, Brushes.LightGray)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="color">Color</param>
        public LabelStateWrapper(string text, Brush color)
        {
            // Used as label text and foreground by MultiStateLabel, and as tooltip and background
            // by MultiStateRectangle.
            Text = text;
            Color = color;
        }
    }
}
