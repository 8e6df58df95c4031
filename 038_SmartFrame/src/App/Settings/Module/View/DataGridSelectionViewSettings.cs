using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of a view that shows the data of one selected sensor in a data grid: the grid's
    /// settings and the index of the selected sensor.
    /// </summary>
    public class DataGridSelectionViewSettings : ViewSettings
    {
        public DataGridSelectionViewSettings() : base()
        {
            settingsList["DataGridControlSettings"] = new DataGridControlSettings();
        }

        public DataGridControlSettings DataGridControlSettings
        {
            get { return GetValue(() => new DataGridControlSettings()); }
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
