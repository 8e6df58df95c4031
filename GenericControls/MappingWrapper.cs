/*
 * Holds one matrix cell: its mapped flag, state flags, position and display settings, each
 * published through PropertyChanged for binding. Most setters raise the event only on a real
 * change, but CellWidth and CellHeigth raise it on every assignment. The owning matrix sets
 * RowIndex and ColumnIndex when it creates the cell and listens for Mapped changes.
 */
using SmartFrame.Basic;
using System;
using System.Drawing;
using System.Windows;
using System.Diagnostics;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// RowIndex and ColumnIndex raise no change notification, unlike the other properties.
    /// </summary>
    [DebuggerDisplay("Available:{Available} Mapped:{Mapped} - Active:{Active}")]
    [Serializable]
    public class MappingWrapper : INotifyPropertyChangedImpl, ICompareSettings<MappingWrapper, bool>
    {
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility cellVisible;
        private bool mapped;
        private bool available;
        private bool active;
        private bool alternating;
        private bool onOnly;
        private bool mappedElsewhere;
        /// <summary>
        /// Stays 8 until a matrix pushes its own size.
        /// </summary>
        private int cellWidth = 8;
        private int cellHeigth = 8;
        private bool isEditable = true;
        private CellStyles cellStyle;
        private Color brushA = Color.Empty;
        private Color brushB = Color.Empty;
        private Color brushC = Color.Empty;
        private Color brushD = Color.Empty;
        private Color brushE = Color.Empty;
        private Color brushHover = Color.Empty;

        /// <summary>
        /// Set by the matrix at creation and never updated, which holds because the matrix only
        /// adds or removes cells at the ends.
        /// </summary>
        public int RowIndex
        {
            get;
            set;
        }

        public int ColumnIndex
        {
            get;
            set;
        }

        public Visibility CellVisible
        {
            get { return cellVisible; }
            set
            {
                if (cellVisible == value) return;
                cellVisible = value;
                NotifyPropertyChanged("CellVisible");
            }
        }
        /// <summary>
        /// Notifying only on a change matters: the matrix's handler runs on each raised Mapped
        /// change, so rewriting the same value triggers neither exclusive clearing nor
        /// MappingChanged.
        /// </summary>
        public bool Mapped
        {
            get { return mapped; }
            set
            {
                if (mapped == value)
                {
                    return;
                }
                mapped = value;
                NotifyPropertyChanged("Mapped");
            }
        }
        public bool Available
        {
            get { return available; }
            set
            {
                if (available == value)
                {
                    return;
                }
                available = value;
                NotifyPropertyChanged("Available");
            }
        }
        public bool Active
        {
            get { return active; }
            set
            {
                if (active == value)
                {
                    return;
                }
                active = value;
                NotifyPropertyChanged("Active");
            }
        }

        public bool Alternating
        {
            get { return alternating; }
            set { if (alternating == value)return; alternating = value; NotifyPropertyChanged("Alternating"); }
        }

        public bool OnOnly
        {
            get { return onOnly; }
            set { if (onOnly == value) return; onOnly = value; NotifyPropertyChanged("OnOnly"); }
        }

        public bool MappedElsewhere
        {
            get { return mappedElsewhere; }
            set { if (mappedElsewhere == value) return; mappedElsewhere = value; NotifyPropertyChanged("MappedElsewhere"); }
        }

        /// <summary>
        /// Raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public int CellWidth
        {
            get { return cellWidth; }
            set { cellWidth = value; NotifyPropertyChanged("CellWidth"); }
        }
        public int CellHeigth
        {
            get { return cellHeigth; }
            set { cellHeigth = value; NotifyPropertyChanged("CellHeigth"); }
        }
        public bool IsEditable
        {
            get { return isEditable; }
            set { if (isEditable != value) { isEditable = value; NotifyPropertyChanged("IsEditable"); } }
        }
        public CellStyles CellStyle
        {
            get { return cellStyle; }
            set { if (cellStyle != value) { cellStyle = value; NotifyPropertyChanged("CellStyle"); } }
        }
        public Color BrushA
        {
            get { return brushA; }
            set { if (brushA != value) { brushA = value; NotifyPropertyChanged("BrushA"); } }
        }
        public Color BrushB
        {
            get { return brushB; }
            set { if (brushB != value) { brushB = value; NotifyPropertyChanged("BrushB"); } }
        }
        public Color BrushC
        {
            get { return brushC; }
            set { if (brushC != value) { brushC = value; NotifyPropertyChanged("BrushC"); } }
        }
        public Color BrushD
        {
            get { return brushD; }
            set { if (brushD != value) { brushD = value; NotifyPropertyChanged("BrushD"); } }
        }
        public Color BrushE
        {
            get { return brushE; }
            set { if (brushE != value) { brushE = value; NotifyPropertyChanged("BrushE"); } }
        }
        public Color BrushHover
        {
            get { return brushHover; }
            set { if (brushHover != value) { brushHover = value; NotifyPropertyChanged("BrushHover"); } }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingWrapper"/> class.
        /// </summary>
        /// <param name="mapping">if set to <c>true</c> the wrapper is mapped to the value on the other side of the matrix.</param>
        public MappingWrapper(bool mapping)
        {
            // With mapping false, Mapped and Active keep their field defaults and raise nothing.
            // Available goes from false to true and raises its event before the matrix has
            // subscribed.
            Mapped = mapping;
            Active = false;
            Available = true;
        }

        /// <summary>
        /// True for the same object, or when position and state flags match. Brushes, sizes, style,
        /// editability, Alternating and CellVisible are ignored.
        /// </summary>
        public bool CompareSettings(MappingWrapper other)
        {
            if (this == other) return true;
            if (other == null) return false;
            return RowIndex == other.RowIndex && ColumnIndex == other.ColumnIndex && Mapped == other.Mapped && Available == other.Available && Active == other.Active && OnOnly == other.OnOnly && MappedElsewhere == other.MappedElsewhere;
        }
    }
}
