using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Module.HW
{
    /// <summary>
    /// On/off button of a HW status row: a click toggles Checked, then the click handler runs.
    /// </summary>
    public class HWStatusCheckButton : CheckBox
    {
        public HWStatusCheckButton(int width, string text, bool isChecked, EventHandler click)
        {
            Appearance = Appearance.Button;
            Font = new Font("Tahoma", 7F, FontStyle.Regular, GraphicsUnit.Point);
            Size = new Size(width, 18);
            Text = text;
            Checked = isChecked;
            Click += click;
        }
    }
}
