/*
 * Keeps each ComboBox entry as an item whose content is a Label holding its text, and gives static
 * helpers that fill a WPF ComboBox from a string list or from enum values, find items by exact
 * text, and select by text or index. Lookups look only at items of this type and skip all others.
 * SetSelectedText relies on IndexOfItem through Item, then falls back to the first item or appends
 * a new one. Populate and a successful enum fill leave index 0 selected, and Populate sets -1 when
 * the list is empty.
 */
using SmartFrame.App.Properties;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using WControl = System.Windows.Controls.Control;
using Label= System.Windows.Controls.Label;
using ComboBox= System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;

namespace SmartFrame.App.Manager
{
    public class StringComboBoxItem : ComboBoxItem
    {
        public StringComboBoxItem(string s)
        {
            Text = s;
        }
        public Label Control
        {
            get
            {
                return Content as Label;
            }
        }
        public string Text
        {
            get
            {
                // Returns null when the content is not a Label, which is why the static helpers
                // coalesce the result to an empty string.
                return Control?.Content.ToString();
            }
            set
            {
                // The first set wraps the text in a new Label, replacing any other content. Later
                // sets reuse that Label.
                if (Control == null)
                {
                    Content = new Label() { Content = value };
                }
                else
                {
                    Control.Content = value;
                }
            }
        }
        /// <summary>
        /// Colours depend on validity and on this item's own IsSelected state. isCurrent only
        /// switches the font to bold.
        /// </summary>
        public void AdjustVisual(bool isValid, bool isCurrent)
        {
            //assuming we have only Label in ComboBoxItem
            Control.Background = WPFPalette.cmbItemBackgroundBrush(isValid, IsSelected);
            Control.Foreground = WPFPalette.cmbItemTextBrush(isValid, IsSelected);
            Control.FontWeight = isCurrent ? FontWeights.Bold : FontWeights.Regular;
            Control.InvalidateVisual();
        }
        public static void Populate(ComboBox cmb, List<string> ls)
        {
            cmb.Items.Clear();
            foreach (string s in ls)
            {
                cmb.Items.Add(new StringComboBoxItem(s));
            }
            cmb.SelectedIndex = 0 < cmb.Items.Count ? 0 : -1;
        }
        public static int IndexOfItem(ComboBox cmb, string s)
        {
            // A null or empty search never matches, even an item whose text is empty.
            if (string.IsNullOrEmpty(s)) return -1;
            for (int i = 0; i < cmb.Items.Count; i++)
            {
                if (cmb.Items[i] is StringComboBoxItem item)
                {
                    // The comparison is exact and case-sensitive. The first match wins, so with
                    // duplicate texts the lowest index is returned.
                    if (s.Equals(item?.Text ?? string.Empty)) return i;
                }
            }
            return -1;
        }
        public static StringComboBoxItem Item(ComboBox cmb, string s)
        {
            int i = IndexOfItem(cmb, s);
            if (0 > i) return null;
            return cmb.Items[i] as StringComboBoxItem;
        }
        public static string TextOfItem(ComboBox cmb, int i)
        {
            if (0 > i || cmb.Items.Count <= i) return string.Empty;
            return (cmb.Items[i] as StringComboBoxItem)?.Text ?? string.Empty;
        }
        public static string SelectedValue(ComboBox cmb)
        {
            return (cmb.SelectedItem as StringComboBoxItem)?.Text ?? string.Empty;
        }
        public static bool SetItem(ComboBox cmb, string s)
        {
            int i = IndexOfItem(cmb, s);
            // A missing text sets the index to -1, which clears the selection rather than keeping
            // the old one.
            cmb.SelectedIndex = i;
            return 0 <= i;
        }
        public static string SetSelectedText(ComboBox cmb, string stringValue)
        {
            return SetSelectedText(cmb, stringValue, true);
        }
        /// <summary>
        /// With items "A" and "B": input "C" with adding on appends "C", selects it and returns
        /// "C". With adding off, it selects index 0 and returns "A". Null or empty input selects
        /// the first item's text. With adding off and an empty box, it returns empty and leaves the
        /// selection alone.
        /// </summary>
        public static string SetSelectedText(ComboBox cmb, string stringValue, bool addIfNotInItemList)
        {
            if (stringValue == null) stringValue = string.Empty;
            StringComboBoxItem item = null;
            if (string.IsNullOrEmpty(stringValue))
            {
                if (cmb.Items.Count > 0)
                {
                    item = cmb.Items[0] as StringComboBoxItem;
                    stringValue = item?.Text ?? string.Empty;
                }
            }
            // If the first item is not of this type, stringValue is now empty, so this lookup
            // finds nothing. With adding on, an empty-text item is then appended.
            if (item == null) item = Item(cmb, stringValue);
            if (addIfNotInItemList && item == null)
            {
                item = new StringComboBoxItem(stringValue);
                cmb.Items.Add(item);
            }
            else if (!addIfNotInItemList && cmb.Items.Count <= 0)
            {
                return string.Empty;
            }
            if (!addIfNotInItemList && item == null)
            {
                cmb.SelectedIndex = 0;
            }
            else
            {
                cmb.SelectedItem = item;
            }
            return SelectedValue(cmb);
        }
        public static bool FillComboBoxWithEnum(ComboBox cmb, Type enumType)
        {
            // The null goes through as a null skip array, so no value is skipped.
            return FillComboBoxWithEnum(cmb, enumType, null);
        }
        public static bool FillComboBoxWithEnum(ComboBox cmb, Type enumType, params object[] skipList)
        {
            return FillComboBoxWithEnum(cmb, null, enumType, skipList);
            //                                       null : no translation
        }
        /// <summary>
        /// A skip entry only counts when its runtime type is exactly enumType, so an int or another
        /// enum's value with the same number skips nothing. A non-null resourceManager switches
        /// each enum name to its translated form.
        /// </summary>
        public static bool FillComboBoxWithEnum(ComboBox cmb, ResourceManager resourceManager, Type enumType, params object[] skipList)
        {
            if (!enumType.IsEnum) return false;
            cmb.Items.Clear();
            foreach (Enum e in Enum.GetValues(enumType))
            {
                bool skip = false;
                if (skipList != null)
                {
                    foreach (object skp in skipList)
                    {
                        if (skp.GetType().Equals(enumType) && skp.Equals(e))
                        {
                            skip = true;
                        }
                    }
                }
                if (!skip)
                {
                    if (resourceManager != null)
                    {
                        cmb.Items.Add(new StringComboBoxItem(Brand.Translate(e.ToString())));
                    }
                    else
                    {
                        cmb.Items.Add(new StringComboBoxItem(e.ToString()));
                    }
                }
            }
            // Returns false when the enum has no members or every value was skipped, and leaves
            // the box cleared.
            if (cmb.Items.Count <= 0) return false;
            cmb.SelectedIndex = 0;
            return true;
        }
    }
}
