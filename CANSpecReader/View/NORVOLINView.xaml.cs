/*
 * Control for one file tab whose DataContext is a KeyValuePair<string, FileViewModel>. When the
 * sensor ComboBox selection changes, it copies the offsets of the selected sensor's first channel
 * into the view model as formatted strings and resets the six Init_ values to zero. trackStack is
 * false while these writes happen and true again after them. An empty ComboBox, or one whose
 * selected entry has no channel dictionary, leaves the view model unchanged.
 */
using CANSpecReader.ViewModel;
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace CANSpecReader.View
{
    /// <summary>
    /// Interaction logic for NORVOLINView.xaml
    /// </summary>
    public partial class NORVOLINView : UserControl
    {
        public NORVOLINView()
        {
            InitializeComponent();
        }

        private void Sensor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext == null)
                return;

            KeyValuePair<string, FileViewModel> fileViewKvp = (KeyValuePair<string, FileViewModel>)this.DataContext;

            ComboBox cb = sender as ComboBox;

            if (!cb.HasItems)
            {
                return;
            }

            // If the selection was lost, for example after a reload, the first sensor is picked.
            // That re-enters this handler with a non-null item.
            if (cb.SelectedItem == null)
            {
                cb.SelectedIndex = 0;
                return;
            }


            // Each item pairs an int sensor key with a dictionary of that sensor's channels by
            // name.
            KeyValuePair<int, Dictionary<string, NORVOLINFileChannel>> kvp = (KeyValuePair<int, Dictionary<string, NORVOLINFileChannel>>)cb.SelectedItem;

            if (kvp.Value == null)
                return;

            fileViewKvp.Value.trackStack = false;

            // The channel taken is the first in the dictionary's enumeration order, and an empty
            // dictionary makes ElementAt throw. Positions use two decimals and orientations none,
            // in the current culture, for example 12.3456 becomes "12.35" and 89.6 becomes "90".
            NORVOLINFileChannel y = kvp.Value.ElementAt(0).Value;
            fileViewKvp.Value.X_Offset = y.X_Offset.ToString("F2");
            fileViewKvp.Value.Y_Offset = y.Y_Offset.ToString("F2");
            fileViewKvp.Value.Z_Offset = y.Z_Offset.ToString("F2");

            fileViewKvp.Value.X_Ori_Offset = y.X_Ori_Offset.ToString("F0");
            fileViewKvp.Value.XZ_Ori_Offset = y.XZ_Ori_Offset.ToString("F0");
            fileViewKvp.Value.YZ_Ori_Offset = y.YZ_Ori_Offset.ToString("F0");

            // The chained assignment sets all six Init_ values to 0 in one statement.
            fileViewKvp.Value.Init_X_Offset = fileViewKvp.Value.Init_Y_Offset = fileViewKvp.Value.Init_Z_Offset = fileViewKvp.Value.Init_X_Ori_Offset = fileViewKvp.Value.Init_XZ_Ori_Offset = fileViewKvp.Value.Init_YZ_Ori_Offset = 0;
            fileViewKvp.Value.trackStack = true;
        }
    }
}
