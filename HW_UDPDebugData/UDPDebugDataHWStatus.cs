/*
 * Builds the module's status display as one line holding a single HWControl bound to a
 * UDPDebugDataHWStatusData. HW_UDPDebugData creates one in InitHWStatus, subscribes to both events
 * and calls Init once with its status data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Module.HW;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    /// <summary>
    /// Status line with one HWControl whose WPF buttons are passed on as SettingsClicked and
    /// ReinitClicked.
    /// </summary>
    public class UDPDebugDataHWStatus : HWStatus
    {
        HWControl StatusControl { get; set; }

        /// <summary>
        /// Clear runs first so the line added here is always HWStatusLines[0]; the HWControl is
        /// created only once per instance.
        /// </summary>
        public void Init(UDPDebugDataHWStatusData statusData)
        {
            Clear();

            HWStatusLines.Add(new System.Collections.Generic.List<System.Windows.Forms.Control>());

            try
            {
                if (null == StatusControl)
                    StatusControl = new HWControl();
            }
            catch
            {
            }
            HWStatusLines[0].Add(StatusControl);
            StatusControl.StatusData = statusData;
            // The control is reused, so earlier handlers are removed before adding them again.
            StatusControl.WPFControl.btnReinit.Click -= BtnReinit_Click;
            StatusControl.WPFControl.btnSettings.Click -= BtnSettings_Click;
            StatusControl.WPFControl.btnReinit.Click += BtnReinit_Click;
            StatusControl.WPFControl.btnSettings.Click += BtnSettings_Click;
        }
        public event EventHandler SettingsClicked;
        public event EventHandler ReinitClicked;

        /// <summary>
        /// The original button is passed on as sender, with empty EventArgs in place of the WPF
        /// routed arguments.
        /// </summary>
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void BtnReinit_Click(object sender, RoutedEventArgs e)
        {
            ReinitClicked?.Invoke(sender, EventArgs.Empty);
        }
    }
}
