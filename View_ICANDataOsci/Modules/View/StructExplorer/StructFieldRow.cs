using System;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;

namespace SmartFrame.Modules.View.StructExplorer
{
    /// <summary>
    /// One row of the StructExplorer grid: a chosen field (or a signal of the osci, or a generated
    /// array/class row), how it is drawn and the points kept for its curve. Stored in the settings.
    /// </summary>
    [Serializable]
    public class StructFieldRow
    {
        public bool Plot { get; set; }
        public Color Color { get; set; }
        public Fill Fill { get; set; }

        /// <summary>
        /// Plotted value = value * Division + Offset.
        /// </summary>
        public double Division { get; set; } = 1;
        public int Offset { get; set; }

        /// <summary>
        /// Number of the curve in the plot; -1 while the row has none.
        /// </summary>
        public int GraphNumber { get; set; } = -1;
        public int Points { get; set; }
        public string ValueText { get; set; }

        public bool FieldIsArray { get; set; }
        public int ArrayIndex { get; set; }

        /// <summary>
        /// Rows made from array plots of other modules: target list columns (one row per z class)
        /// and phase data.
        /// </summary>
        public bool IsTargetListArray { get; set; }
        public bool IsPhaseDataArray { get; set; }
        public int ClassIndex { get; set; }

        /// <summary>
        /// The signal of an osci row: SensorID -1 is a channel signal, TargetID -1 a control signal.
        /// </summary>
        public int SensorID { get; set; } = -1;
        public int TargetID { get; set; } = -1;
        public int SignalID { get; set; } = -1;

        public List<double> PlotValueList { get; set; } = new List<double>();
        public List<double> PlotTimeList { get; set; } = new List<double>();
        public List<double> PlotXValueList { get; set; } = new List<double>();
    }
}
