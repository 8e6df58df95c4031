using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Controls
{
    /// <summary>
    /// Look of the check boxes of a CheckBoxComboBox.
    /// </summary>
    public class CheckBoxProperties
    {
        public Color ForeColor { get; set; } = SystemColors.ControlText;
    }

    /// <summary>
    /// Combo box whose drop down shows a check box per item; its text lists the checked items.
    /// </summary>
    public class CheckBoxComboBox : ComboBox
    {
        private readonly List<CheckBox> checkBoxItems = new List<CheckBox>();

        public event EventHandler CheckBoxCheckedChanged;

        public CheckBoxProperties CheckBoxProperties { get; set; } = new CheckBoxProperties();

        public string DisplayMemberSingleItem { get; set; }

        /// <summary>
        /// A check box for each item, made when first asked for.
        /// </summary>
        public List<CheckBox> CheckBoxItems
        {
            get
            {
                for (int i = checkBoxItems.Count; i < Items.Count; i++)
                {
                    CheckBox checkBox = new CheckBox { Text = Items[i].ToString(), ForeColor = CheckBoxProperties.ForeColor, AutoSize = true };
                    checkBox.CheckedChanged += (s, e) =>
                    {
                        UpdateText();
                        CheckBoxCheckedChanged?.Invoke(s, e);
                    };
                    checkBoxItems.Add(checkBox);
                }
                return checkBoxItems;
            }
        }

        public void Clear()
        {
            Items.Clear();
            checkBoxItems.Clear();
        }

        public void UpdateText()
        {
            Text = string.Join(", ", CheckBoxItems.FindAll(c => c.Checked).ConvertAll(c => c.Text));
        }

        /// <summary>
        /// Shows the check boxes instead of the plain list.
        /// </summary>
        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            BeginInvoke((Action)(() => DroppedDown = false));
            ToolStripDropDown dropDown = new ToolStripDropDown();
            foreach (CheckBox checkBox in CheckBoxItems)
            {
                dropDown.Items.Add(new ToolStripControlHost(checkBox));
            }
            dropDown.Closed += (s, a) => dropDown.Items.Clear();
            dropDown.Show(this, 0, Height);
        }
    }
}
