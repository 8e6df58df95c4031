using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Set Notice Levels for Interface Explorer (the higher, the more significant the message is)
    /// </summary>
    public enum NOTICE_LEVEL : int
    {
        /// <summary>
        /// Explicit values let callers compare levels numerically, e.g. keeping a message only when
        /// level &gt;= NL_WARNING (2).
        /// </summary>
        NL_VERBOSE = 0,
        NL_INFO = 1,
        NL_WARNING = 2,
        NL_ERROR = 3,
        NL_STOP_ERROR = 4
    }

    /// <summary>
    /// Only for OutputForms.
    /// </summary>
    public interface IUMRROutputForm
    {
        /// <summary>
        /// Force a refresh of the window
        /// </summary>
        /// <returns>true, if target system was touched</returns>
        bool Redraw();

        /// <summary>
        /// Provide a data package to be displayed
        /// </summary>
        /// <returns>true, if object has processed this data package and the data package can be discarded now, otherwise false </returns>
        bool UpdateData(DataBlockAPI dataBlockAPI);
    }//End of interface IUMRROutputForm

    /// <summary>
    /// Font Style of a text
    /// </summary>
    public enum FONT_STYLE : int
    {
        /// <summary>
        /// Implicit values 0 to 2; the styles are plain values, not combinable bit flags.
        /// </summary>
        FONT_STYLE_NORMAL,
        FONT_STYLE_BOLD,
        FONT_STYLE_ITALIC
    }//End of enum FONT_STYLE

    /// <summary>
    /// NO_HEATMAP is 0, so a default-initialized field of this type means no heatmap.
    /// </summary>
    public enum E_HEATMAP_TYPE : int
    {
        NO_HEATMAP,
        HEATMAP_DEFAULT,
        HEATMAP_FROZEN,
        HEATMAP_SENSOR_FIELD_OF_VIEW,
        HEATMAP_DETECTION_PROBABILITY,
        HEATMAP_TARGET_TRACK_ASSIGNMENT,
        HEATMAP_SPLINE_ASSIGNMENT
    } // End of enum E_HEATMAP_TYPE

}
