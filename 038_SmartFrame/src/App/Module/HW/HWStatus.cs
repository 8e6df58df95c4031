using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Module.HW
{
    /// <summary>
    /// Status of one hardware unit as the HW monitor shows it: rows of controls and the CAN buses
    /// the unit provides.
    /// </summary>
    public class HWStatus
    {
        public List<List<Control>> HWStatusLines { get; } = new List<List<Control>>();

        /// <summary>
        /// Set by the module when its rows changed; the HW monitor rebuilds its panels and clears it.
        /// </summary>
        public bool RefreshHWMonitor { get; set; }

        public bool Invisible { get; set; }

        public bool CANBusNumbersChanged { get; set; }

        public List<uint> CANBusNumberList { get; } = new List<uint>();

        /// <summary>
        /// Description per entry of CANBusNumberList.
        /// </summary>
        public List<string> CANBusExtendedStringList { get; } = new List<string>();

        /// <summary>
        /// 1 when the unit's buses are the secondary line of a HW bumper, else 0.
        /// </summary>
        public int CanBusIsSecBumper { get; set; }
    }

    /// <summary>
    /// Label of a HW status row. The ...ThreadSafe setters may be used from any thread.
    /// </summary>
    public class HWStatusLabel : Label
    {
        public HWStatusLabel(int width, string text)
        {
            AutoSize = false;
            Font = new Font("Tahoma", 7F, FontStyle.Regular, GraphicsUnit.Point);
            Size = new Size(width, 16);
            TextAlign = ContentAlignment.MiddleLeft;
            Text = text;
        }

        /// <summary>
        /// Set when the text changed; the HW monitor refreshes the label and clears it.
        /// </summary>
        public bool UpdateMe { get; set; }

        public bool Bold
        {
            get { return Font.Bold; }
            set { Font = new Font(Font, value ? FontStyle.Bold : FontStyle.Regular); }
        }

        public string TextThreadSafe
        {
            set { RunOnUIThread(() => { Text = value; UpdateMe = true; }); }
        }

        public bool VisibleThreadSafe
        {
            set { RunOnUIThread(() => Visible = value); }
        }

        private void RunOnUIThread(Action action)
        {
            if (InvokeRequired)
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(action);
                }
                return;
            }
            action();
        }
    }

    /// <summary>
    /// Reports a USB device that was plugged in or removed.
    /// </summary>
    public class USBDeviceChangeDetectionEventArgs : EventArgs
    {
    }
}
