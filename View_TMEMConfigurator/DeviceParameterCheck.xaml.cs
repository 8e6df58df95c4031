/*
 * Shows a device's communication state and compass-calibration progress in a WPF user control, and
 * passes calibration requests up to its parent elements. Two dependency properties, IsDeviceActive
 * and Progress, copy each new value into a named child control through their change callbacks. A
 * click on the calibrate button is turned into a bubbling CalibrateButtonClicked routed event for
 * an ancestor to handle. setCalibrationVisibility shows or hides the calibration widgets as a
 * group.
 */
using SmartFrame.Modules.View.TMConfigurator;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaktionslogik für DeviceParameterCheck.xaml
    /// </summary>
    public partial class DeviceParameterCheck : UserControl
    {
        public DeviceParameterCheck()
        {
            InitializeComponent();
            // The named child controls exist only after InitializeComponent, so the bar can be
            // reset to zero only here.
            pbCompassCalibration.Value = 0;
        }

        #region Dependency Properties

        public static readonly DependencyProperty IsDeviceActiveProperty =
            DependencyProperty.Register("IsDeviceActive", typeof(bool), typeof(DeviceParameterCheck), new PropertyMetadata(false, OnIsDeviceActivePropertyChanged));

        public bool IsDeviceActive
        {
            get { return (bool)GetValue(IsDeviceActiveProperty); }
            set { SetValue(IsDeviceActiveProperty, value); }
        }

        /// <summary>
        /// Mirrors the new value into the communication toggle, so setting IsDeviceActive to true
        /// checks it.
        /// </summary>
        private static void OnIsDeviceActivePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DeviceParameterCheck dpc = (DeviceParameterCheck)source;
            dpc.tlCommunication.IsChecked = (bool)e.NewValue;
        }

        #endregion

        #region Progress

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int), typeof(DeviceParameterCheck), new PropertyMetadata(0, OnProgressPropertyChanged));

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set
            {
                // A value outside the bar's Minimum..Maximum is dropped silently and the old value
                // stays. This check runs only through this setter: bindings and direct SetValue
                // calls skip it.
                if (value < pbCompassCalibration.Minimum || value > pbCompassCalibration.Maximum)
                    return;

                SetValue(ProgressProperty, value);
            }
        }

        private static void OnProgressPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DeviceParameterCheck dpc = (DeviceParameterCheck)source;
            dpc.pbCompassCalibration.Value = (int)e.NewValue;
        }

        #endregion


        private void OnbtnCalibrateCompassClick(object sender, RoutedEventArgs e)
        {
            raiseCalibrateButtonClickedEvent();
        }

        #region Routed Events

        /// <summary>
        /// Bubble routing lets any ancestor subscribe to this event without holding a reference to
        /// the control.
        /// </summary>
        public static RoutedEvent CalibrateButtonClickedEvent = EventManager.RegisterRoutedEvent("CalibrateButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceParameterCheck));
        public event RoutedEventHandler CalibrateButtonClicked
        {
            add { AddHandler(CalibrateButtonClickedEvent, value); }
            remove { RemoveHandler(CalibrateButtonClickedEvent, value); }
        }
        private void raiseCalibrateButtonClickedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(DeviceParameterCheck.CalibrateButtonClickedEvent);
            RaiseEvent(args);
        }
        #endregion

        public void setCalibrationVisibility(Visibility visibility)
        {
            lblInitCompassCal.Visibility = visibility;
            okCompassCalibration.Visibility = visibility;
            btnCalibrateCompass.Visibility = visibility;
            // The progress bar is only ever hidden here, never shown, so Visible or Hidden leaves
            // its current visibility unchanged.
            if (visibility == Visibility.Collapsed)
                pbCompassCalibration.Visibility = visibility;
        }
    }
}
