using System;
using System.Drawing;

namespace SmartFrame.App.Module.View
{
    /// <summary>
    /// Colour and thickness (pixels) of a line a view draws, e.g. a radar barrier between two
    /// sensors.
    /// </summary>
    [Serializable]
    public class LineSetting
    {
        public Color Color { get; set; }

        public float Thickness { get; set; }
    }
}
