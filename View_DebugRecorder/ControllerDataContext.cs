/*
 * Holds which of two sections, replay or record, is selected, and turns that integer into a
 * Visibility or a bool for XAML bindings. Both converters compare the bound SelectedSection with a
 * section number given as the string converter parameter, so each section's controls can be shown,
 * hidden or checked from one property; the boolean converter also writes a section back when a
 * toggle changes.
 */
using System;

using System.Windows.Data;

using SmartFrame.Basic;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Container class form binding data and controll selected section (ValueConverter SectionToVisibilityConverter)
    /// </summary>
    public class ControllerDataContext : INotifyPropertyChangedImpl
    {
        public const int SelectReplay = 0;
        public const int SelectRecord = 1;
        int _SelectedSection = 0;
        /// <summary>
        /// Any value other than SelectReplay becomes SelectRecord, so an argument of 5 selects
        /// section 1; the setter below does no such clamping.
        /// </summary>
        public ControllerDataContext(int defaultSelectedSection = SelectRecord)
        {
            if (defaultSelectedSection != SelectReplay)
                defaultSelectedSection = SelectRecord;
            _SelectedSection = defaultSelectedSection;
        }
        public int SelectedSection
        {
            get { return  _SelectedSection; }
            set
            {
                if (_SelectedSection != value)
                {
                    _SelectedSection = value;
                    NotifyPropertyChanged("SelectedSection");
                }
            }
        }
    }

    public class SectionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be a string; if it doesn't parse, TryParse leaves 0 and the value
            // is compared with SelectReplay. Equals matches only a boxed int, so a bound value of
            // another type gives Collapsed.
            int teilnehmer = 0;
            int.TryParse((string)parameter, out teilnehmer);
            return (value.Equals(teilnehmer)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("ConvertBack not supported!");
        }
    }

    public class SectionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int teilnehmer = 0;
            int.TryParse((string)parameter, out teilnehmer);
            return (value.Equals(teilnehmer));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int teilnehmer = 0;
            // A parsed parameter with a true value returns that section; otherwise the other
            // section is returned. For example, "1" with false gives 0, and an unparseable
            // parameter gives SelectRecord. The bool is read only after parsing succeeds.
            if (int.TryParse((string)parameter, out teilnehmer) && System.Convert.ToBoolean(value))
                return teilnehmer;
            else
                return (teilnehmer == ControllerDataContext.SelectRecord) ? ControllerDataContext.SelectReplay : ControllerDataContext.SelectRecord;
        }
    }
}
