/*
 * Multi-binding converter that builds a lane suffix such as "@ <name>" from a zones page and a
 * lane key, or returns an empty string when no valid lane is selected.
 */
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    public class LaneNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                IWZones wZones = values[0] as IWZones;
                // values[1] must be a boxed int; a failed cast, a bad index or a null lane ends in
                // the catch and yields an empty string.
                int key = (int)values[1];
                // With a zones page, both validity and the name come from its tisf lanes; without
                // one, any key of 0 or more is valid and the name is the default prefix plus the
                // key, e.g. key 2 gives "@ " + prefix + "2", while -1 gives an empty string.
                return (wZones != null ? wZones.tisf.validLaneKey(key) : key >= 0) ? // only add the lane index when a valid lane is selected
                    String.Format("@ {0}", wZones != null ? wZones.tisf.Lanes[key].HMIName
                                                            : LaneSettings.DefaultNamePrefix + key)
                                                            : String.Format(String.Empty);
            }
            catch { }
            return String.Empty;

        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
