using System;
using System.Drawing;

namespace SmartFrame.App.Module.View
{
    /// <summary>
    /// An alarm raised in an alarm zone: where (metres) and when it happened and in which zone.
    /// Views keep clones of the alarms they show.
    /// </summary>
    [Serializable]
    public class Alarm : ICloneable
    {
        public PointF Position { get; set; }

        public string Date { get; set; }

        public string Time { get; set; }

        public string ZoneName { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
