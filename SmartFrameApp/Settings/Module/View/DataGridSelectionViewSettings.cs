using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of a view that shows the data of one selected sensor in a data grid: the grid's
    /// settings, the index of the selected sensor and the columns plotted as arrays.
    /// </summary>
    public class DataGridSelectionViewSettings : DataGridViewSettings
    {
        public DataGridSelectionViewSettings() : base()
        {
            SetDLLInfo();
        }

        /// <summary>
        /// Columns whose values are sent to the osci as arrays: y, then z (colour classes), then x.
        /// </summary>
        [Browsable(false)]
        public System.Collections.Generic.List<string> ChoosenArrayPlotFields
        {
            get { return GetValue(() => new System.Collections.Generic.List<string>()); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public int SelectedID
        {
            get { return GetValue(0); }
            set { SetValue(value); }
        }
    }
}
