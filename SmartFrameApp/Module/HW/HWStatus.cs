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

        /// <summary>
        /// Removes all rows; the HW monitor rebuilds the unit's panel.
        /// </summary>
        public void Clear()
        {
            HWStatusLines.Clear();
            RefreshHWMonitor = true;
        }

        public void ClearCANBusList()
        {
            CANBusNumberList.Clear();
            CANBusExtendedStringList.Clear();
        }

        public void AddCANBus(uint canBusNumber, string description)
        {
            CANBusNumberList.Add(canBusNumber);
            CANBusExtendedStringList.Add(description);
        }

        /// <summary>
        /// Disposes the controls of all rows and removes the rows.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (List<Control> line in HWStatusLines)
            {
                foreach (Control control in line)
                {
                    control.Dispose();
                }
            }
            Clear();
        }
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

        public HWStatusLabel(int width)
            : this(width, string.Empty)
        {
        }

        /// <summary>
        /// Status icon: a small square in the given color.
        /// </summary>
        public HWStatusLabel(Color color)
            : this(16, string.Empty)
        {
            BackColor = color;
        }

        public HWStatusLabel(int width, string text, Color backColor)
            : this(width, text)
        {
            BackColor = backColor;
        }

        public HWStatusLabel(string text, bool autoSize, Color backColor)
            : this(16, text)
        {
            AutoSize = autoSize;
            BackColor = backColor;
        }

        private ToolTip toolTip;
        private uint fillingState;

        public Color BackColorThreadSafe
        {
            set { RunOnUIThread(() => BackColor = value); }
        }

        public string ToolTipTextThreadSafe
        {
            set
            {
                RunOnUIThread(() =>
                {
                    if (toolTip == null)
                    {
                        toolTip = new ToolTip();
                    }
                    toolTip.SetToolTip(this, value);
                });
            }
        }

        /// <summary>
        /// Part of the label in percent (0 to 100) drawn as a bar behind the text.
        /// </summary>
        public uint FillingStateThreadSafe
        {
            set { RunOnUIThread(() => { fillingState = Math.Min(value, 100u); Invalidate(); }); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (fillingState > 0)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(80, ForeColor)))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, Width * (int)fillingState / 100, Height);
                }
            }
            base.OnPaint(e);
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
    /// Button of a HW status row.
    /// </summary>
    public class HWStatusButton : Button
    {
        public HWStatusButton(int width, string text, EventHandler click)
        {
            Font = new Font("Tahoma", 7F, FontStyle.Regular, GraphicsUnit.Point);
            Size = new Size(width, 18);
            Text = text;
            Click += click;
        }

        /// <summary>
        /// Removes the click handler given to the constructor and disposes the button.
        /// </summary>
        public void Dispose(EventHandler click)
        {
            Click -= click;
            Dispose();
        }
    }

    /// <summary>
    /// Reports a USB device that was plugged in or removed.
    /// </summary>
    public class USBDeviceChangeDetectionEventArgs : EventArgs
    {
        /// <summary>
        /// USB vendor and product id of the device, as four hex digits (e.g. "077E").
        /// </summary>
        public string VID { get; set; }
        public string PID { get; set; }
    }
}
