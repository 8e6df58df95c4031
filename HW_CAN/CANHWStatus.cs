/*
 * Puts the CAN status control into the hardware status view and turns its Settings and Reinit
 * button clicks into this object's SettingsClicked and ReinitClicked events. Init builds one
 * status line and wires the buttons, Deinit unwires them, and Update passes new status data to the
 * control on its UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SmartFrame.App.Module.HW;
using SmartFrame.Modules.HW.CAN;
using SmartFrame.Modules.HW.CAN.Properties;
using SmartFrame.Modules.HW.CAN.Controls;

namespace SmartFrame.Modules.HW.CAN
{
    public class CANHWStatus : HWStatus
    {
        public CANHWStatusControl StatusControl { get; set; }

        public void Init()
        {
            Clear();
            HWStatusLines.Add(new List<Control>());

            if (StatusControl == null)
            {
                StatusControl = new CANHWStatusControl();
            }
            HWStatusLines[0].Add(StatusControl);
            // Every Init adds another subscription, so Init and Deinit need to be called in pairs
            // to keep one handler per button.
            StatusControl.StatusWPF.btnSettings.Click += Settings_Click;
            StatusControl.StatusWPF.btnReinit.Click += Reinit_Click;
        }
        
        /// <summary>
        /// Assumes Init has run, because StatusControl is used without a null check.
        /// </summary>
        public void Deinit()
        {
            StatusControl.StatusWPF.StatusData = null;
            StatusControl.StatusWPF.btnSettings.Click -= Settings_Click;
            StatusControl.StatusWPF.btnReinit.Click -= Reinit_Click;
        }

        public void Update(CANHWStatusData statusData)
        {
            // BeginInvoke queues the assignment on the control's dispatcher and returns at once,
            // so Update can be called from driver or timer threads.
            StatusControl.StatusWPF.Dispatcher.BeginInvoke(new Action(() =>
            {
                StatusControl.StatusWPF.StatusData = statusData;
            }));
        }

        private void Settings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(sender, e);
        }
        private void Reinit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReinitClicked?.Invoke(sender, e);
        }

        public event EventHandler SettingsClicked;
        public event EventHandler ReinitClicked;
    }
}
