using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Place, size and state of a window that is not a module of its own (a sub-window of a
    /// view). Four values are written; derived classes count on that number.
    /// </summary>
    [Serializable]
    public class SimpleFormSettings
    {
        [Browsable(false)]
        public Point Location { get; set; }

        [Browsable(false)]
        public Size Size { get; set; }

        [Browsable(false)]
        public FormWindowState WindowState { get; set; }

        [Browsable(false)]
        public string FormIdentifierString { get; set; } = string.Empty;

        public SimpleFormSettings()
        {
        }

        public SimpleFormSettings(SerializationInfo info, StreamingContext context)
        {
            Location = (Point)info.GetValue("Location", typeof(Point));
            Size = (Size)info.GetValue("Size", typeof(Size));
            WindowState = (FormWindowState)info.GetValue("WindowState", typeof(FormWindowState));
            FormIdentifierString = info.GetString("FormIdentifierString");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Location", Location);
            info.AddValue("Size", Size);
            info.AddValue("WindowState", WindowState);
            info.AddValue("FormIdentifierString", FormIdentifierString);
        }
    }
}
