/*
 * Fills a tooltip with a polygon's name, point count and direction or type toggle. It also adds
 * one read-only textbox for each sensor key that resolves through the given sensor dictionary.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaction logic for PolygonTTip.xaml
    /// </summary>
    public partial class PolygonTTip : UserControl
    {
        public PolygonTTip(PolygonSettings ts, ObservableDictionary<int, SensorSettings> Sensors)
        {
            InitializeComponent();
            txtName.Text = ts.HMIName;
            txtNbPoints.Content = ts.PointList.Count.ToString();
            // Checked for every direction other than APPROACHING.
            tbDirection.IsChecked = ts.Direction != PolygonDirection.APPROACHING;
            // The direction toggle shows only for DIRECTION polygons, and the advanced toggle for
            // all other types, checked when the type is LIMIT.
            tbDirection.Visibility = ts.Type == PolygonType.DIRECTION ? Visibility.Visible : Visibility.Collapsed;
            tbAdvanced.Visibility = ts.Type != PolygonType.DIRECTION ? Visibility.Visible : Visibility.Collapsed;
            tbAdvanced.IsChecked = ts.Type == PolygonType.LIMIT;

            // lbNone is hidden as soon as the polygon lists any sensor key. If none of those keys
            // exist in the dictionary, no box is added and the list stays empty.
            if (ts.Sensors.Count != 0)
            {
                lbNone.Visibility = Visibility.Hidden;
                for (int i = 0; i < ts.Sensors.Count; i++)
                {
                    string sensorName = getSensorName(ts, i, Sensors);
                    if (sensorName != null)
                    {
                        TextBox txt = new TextBox();
                        txt.IsEnabled = false;
                        txt.Text = sensorName;
                        txt.MaxWidth = 180;

                        spSensors.Children.Add(txt);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an index past the list or for a key missing from the dictionary, so the
        /// caller skips that entry.
        /// </summary>
        private string getSensorName(PolygonSettings ts, int i, ObservableDictionary<int, SensorSettings> Sensors)
        {
            if (i >= ts.Sensors.Count)
                return null;

            if (!Sensors.ContainsKey(ts.Sensors[i]))
                return null;          

            return Sensors[ts.Sensors[i]].HMIName;
        }
    }
}
