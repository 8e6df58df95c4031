/*
 * Value converter that ignores the bound value and computes button enablement from the current
 * state of the ControllerCore singleton. The string converter parameter selects the rule, an
 * unknown parameter gives false, and converting back yields null.
 */
using SmartFrame.App.Forms.Controller;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SmartFrame.Modules.View.DebugRecorder
{
    public class ccStateToBooleanConverter : IValueConverter
    {
        #region Methods
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IControllerCore ctrl = ControllerCore.Instance;

            // For example, while replaying and paused, PlayStartEnable is true and PlayPauseEnable
            // is false. A null parameter matches no case and gives false.
            switch ((string)parameter)
            {
                case "RecStartEnable":
                    return ctrl.Monitoring && !ctrl.Recording && !ctrl.Replaying;

                case "RecStopEnable":
                    return ctrl.Recording;

                case "RecSettingsEnable":
                    return !ctrl.Recording;

                case "PlayStartEnable":
                case "PlayToPosEnable":
                case "PlayToEndEnable":
                    return !ctrl.Recording && (!ctrl.Replaying || ctrl.Pausing);

                case "PlayPauseEnable":
                    return ctrl.Replaying && !ctrl.Pausing;

                case "PlayStopEnable":
                    return ctrl.Replaying || ctrl.Pausing;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
