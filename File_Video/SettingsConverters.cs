/*
 * Expandable property grid converters for video file sink and source settings.
 */
using System.ComponentModel;

namespace SmartFrame.Modules.File.Video
{
    public class VideoFileSinkSettingsConverter : ExpandableObjectConverter
    {
    }

    public class VideoFileSourceSettingsConverter : ExpandableObjectConverter
    {
    }
}
