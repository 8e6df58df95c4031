using System;
using System.Drawing;
using System.Diagnostics;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Little class to handle the position + Key id
    /// </summary>
    [Serializable]
    [DebuggerDisplay("X = {Position.X} Y = {Position.Y}")]
    public struct LanePoint
    {
        [System.ComponentModel.Browsable(false)]
        public int Key;
        [System.ComponentModel.Browsable(false)]
        public PointF Position; // 2 float (x,y) and defines the position of the Lane

        /// <summary>
        /// Any negative key marks a point as empty, not only -1.
        /// </summary>
        public bool isEmpty { get { return 0 > Key; } }
         
        public LanePoint(int k, PointF p) { Key = k; Position = p;  }

        /// <summary>
        /// This is a mutable static field, so writing to it changes the empty marker for every
        /// caller.
        /// </summary>
        public static LanePoint Empty = new LanePoint() { Key = -1 };
    }
}
