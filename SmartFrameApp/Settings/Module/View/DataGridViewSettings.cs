namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of a view that shows its data in a data grid.
    /// </summary>
    public class DataGridViewSettings : ViewSettings
    {
        public DataGridViewSettings() : base()
        {
            settingsList["DataGridControlSettings"] = new DataGridControlSettings();
        }

        public DataGridControlSettings DataGridControlSettings
        {
            get { return GetValue(() => new DataGridControlSettings()); }
            set { SetValue(value); }
        }
    }
}
