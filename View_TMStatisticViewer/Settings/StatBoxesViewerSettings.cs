/*
 * Holds the statistic boxes tab's layout choice, selected lane tab and box size; only a layout
 * change raises a notification, the other two are plain properties.
 */
using System;
using System.Drawing;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMStatisticViewer.Settings
{
    /// <summary>
    /// Layout of the statistic boxes tab; a new tab layout is announced through
    /// PropertyValueChanged.
    /// </summary>
    [Serializable]
    public class StatBoxesViewerSettings : PropertyChangedNotifierSettings
    {
        public enum StatisticBoxesTabLayoutTypes
        {
            OneTabPerLane,
            OneTabPerSensor,
            AllOnOne
        }

        private StatisticBoxesTabLayoutTypes statisticBoxesTabLayout = StatisticBoxesTabLayoutTypes.OneTabPerLane;
        public StatisticBoxesTabLayoutTypes StatisticBoxesTabLayout
        {
            get { return statisticBoxesTabLayout; }
            set
            {
                statisticBoxesTabLayout = value;
                // Notifies on every set, even when the value is unchanged, so listeners rebuild
                // the tabs each time.
                NotifyPropertyChanged("StatisticBoxesTabLayout");
            }
        }

        public int SelectedLaneTab { get; set; }

        public Size BoxSize { get; set; } = new Size(400, 150);
    }
}
