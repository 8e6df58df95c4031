/*
 * Code-behind of the WPF panel, which turns a Sensor3DPosition into control states. Each position
 * overload returns on null and otherwise passes the relevant value to a primitive overload.
 * setCalibrationPossible disables the calibrate button and resets the readouts when calibration
 * isn't possible. setCompassValues only drives the horizon while that button is enabled, so it
 * must run after setCalibrationPossible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    /// <summary>
    /// Interaktionslogik für Sensor3DPositionWPF.xaml
    /// </summary>
    public partial class Sensor3DPositionWPF : UserControl
    {
        public Sensor3DPositionWPF()
        {
            InitializeComponent();
        }

        public void setCalibrationState(Sensor3DPosition position) {
            if (position == null) return;
            setCalibrationState(position.IsCompassCalibrated);
        }
        public void setCalibrationState(Boolean isCalibrated)
        {
            okCalibrationState.CurrentState = isCalibrated ? LabelStates.OK : LabelStates.NOT_OK;
        }
        public void setCalibrationPossible(Sensor3DPosition position)
        {
            if (position == null) return;
            // Calibration needs HasStellaris, a calibrated ACC, and an update within the last
            // COMMUNICATION_ERROR_THREASHOLD (200 ms) according to LastTick.
            setCalibrationPossible(position.HasStellaris && position.IsACCCalibrated && !ThreadUtils.TimeoutOccured(position.LastTick, CONSTS.COMMUNICATION_ERROR_THREASHOLD));
        }
        public void setCalibrationPossible(Boolean isCalibrationPossible)
        {
            btnCalibrateCompass.IsEnabled = isCalibrationPossible;
            if (!isCalibrationPossible)
            {
                artHorizont.Reset();
                artHorizont.Update(false);
                okCalibrationState.CurrentState = LabelStates.NOT_AVAILABLE;
                tbCount.Text = Properties.Resources.str_NotAvailable;
                tbFitError.Text = Properties.Resources.str_NotAvailable;
                pbCalibration.Visibility = Visibility.Hidden;
                btnCalibrateCompass.Content = Properties.Resources.str_StartCalibration;
            }
        }
        public void setCalibrationProgress(Sensor3DPosition position)
        {
            if (position == null) return;
            setCalibrationProgress(position.BufferCount);
        }
        public void setCalibrationProgress(int bufferCount)
        {
            // Example: 45 gives 45 / 90 = 0.5, so 50 %. A count of 120 clamps to 90 (100 %) and -5
            // clamps to 0.
            int clampedCount = Math.Max(0, Math.Min(90, bufferCount));
            this.pbCalibration.Value = (int)((clampedCount / CONSTS.MAX_BUFFERCOUNT) * 100f);
        }
        public void setCompassValues(Sensor3DPosition position)
        {
            if (position == null) return;
            if(position.IsACCCalibrated)
            {
                // The enabled state is the one setCalibrationPossible just set, so angles are not
                // drawn while calibration is impossible.
                if (btnCalibrateCompass.IsEnabled)
                {
                    artHorizont.SetCurrent(position.Yaw, position.Pitch, position.Roll);
                    if(!position.IsCompassCalibrated)
                        artHorizont.yawState = Controls.ArtificialHorizont.FlagStates.NOT_OK;
                    artHorizont.Update(false);
                }
                if (position.IsCompassCalibrated)
                {
                    // The count and fit error are only meaningful after compass calibration; until
                    // then both show not-available.
                    tbCount.Text = position.BufferCount.ToString();
                    tbFitError.Text = String.Format(CONSTS.FORMATSTRING_FLOAT_2DECIMALS, position.FitError);
                }
                else
                {
                    tbCount.Text = Properties.Resources.str_NotAvailable;
                    tbFitError.Text = Properties.Resources.str_NotAvailable;
                }
            }
        }
    }
}
