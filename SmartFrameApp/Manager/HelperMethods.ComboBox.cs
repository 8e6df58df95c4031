using System;
using System.Windows.Forms;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Combo box helpers of the download view.
    /// </summary>
    public partial class HelperMethods
    {
        /// <summary>
        /// The channel of a CAN combo box item: "CAN1  [PCAN]" gives "CAN1", "virtual" stays.
        /// </summary>
        public string GetCANNumberString(string item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            int end = item.IndexOf("  [", StringComparison.Ordinal);
            return end < 0 ? item : item.Substring(0, end);
        }

        /// <summary>
        /// Selects the item with the text; without one the text is shown as it is.
        /// </summary>
        public void SetSelectedComboBoxText(ComboBox comboBox, string text)
        {
            int index = comboBox.FindStringExact(text);
            if (index >= 0)
            {
                comboBox.SelectedIndex = index;
            }
            else
            {
                comboBox.Text = text;
            }
        }

        /// <summary>
        /// Widens the drop-down list to its longest item.
        /// </summary>
        public static void AutoDropDownWidth(ComboBox comboBox)
        {
            int width = comboBox.Width;
            foreach (object item in comboBox.Items)
            {
                width = Math.Max(width, TextRenderer.MeasureText(comboBox.GetItemText(item), comboBox.Font).Width + SystemInformation.VerticalScrollBarWidth);
            }
            comboBox.DropDownWidth = width;
        }

        /// <summary>
        /// Fills the combo box with the enum's values in declaration order, each shown by its text
        /// in the resources (key enum_Type_Value) or else by its name, and selects the first;
        /// false if the type is no enum.
        /// </summary>
        public bool FillComboBoxWithEnum(ComboBox comboBox, System.Resources.ResourceManager resourceManager, Type enumType)
        {
            if (!enumType.IsEnum)
            {
                return false;
            }
            comboBox.Items.Clear();
            foreach (Enum value in Enum.GetValues(enumType))
            {
                string key = string.Format(SmartFrame.Basic.LocalizationUtil.SFEnumValueResourceFormat, enumType.Name, value);
                comboBox.Items.Add(resourceManager?.GetString(key) ?? value.ToString());
            }
            comboBox.SelectedIndex = comboBox.Items.Count > 0 ? 0 : -1;
            return comboBox.Items.Count > 0;
        }
    }
}
