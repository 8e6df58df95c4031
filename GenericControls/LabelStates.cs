using System;
using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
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
