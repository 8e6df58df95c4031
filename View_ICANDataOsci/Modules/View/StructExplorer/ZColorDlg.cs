/*
 * A modal Windows Forms dialog edits the z colour classing stored in a StructExplorer settings
 * object. The Settings setter copies the stored values into the controls. The OK button's Click
 * runs Apply, which writes the control values back into that same object, so Settings must be set
 * before the dialog is shown. Cancel writes nothing back.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.StructExplorer
{
    /// <summary>
    /// Asks for the colour classes of a z field: number of classes, value range, colour map and
    /// whether points outside the range are hidden. OK writes them to the settings.
    /// </summary>
    public class ZColorDlg : Form
    {
        /// <summary>
        /// A stored count outside 2..256 is clamped by the Settings setter, because assigning an
        /// out-of-range Value to a NumericUpDown throws.
        /// </summary>
        private readonly NumericUpDown nudClasses = new NumericUpDown { Minimum = 2, Maximum = 256 };
        private readonly NumericUpDown nudMin = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 2 };
        private readonly NumericUpDown nudMax = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 2 };
        /// <summary>
        /// The list holds every ColorMaps value as a boxed enum, which Apply casts back.
        /// </summary>
        private readonly ComboBox cmbColorMap = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(HelperMethods.ColorMaps)) };
        private readonly CheckBox chkHide = new CheckBox { Text = "Hide points outside the range", AutoSize = true };
        private StructExplorerSettings settings;

        public ZColorDlg()
        {
            Text = "Z Colour Classes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Apply runs before the dialog closes with DialogResult.OK.
            btnOK.Click += (s, e) => Apply();
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // The two-column table fills row by row, so each label sits left of its control,
            // chkHide spans both columns and OK and Cancel share the last row.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            table.Controls.Add(new Label { Text = "Classes:", AutoSize = true });
            table.Controls.Add(nudClasses);
            table.Controls.Add(new Label { Text = "Min value:", AutoSize = true });
            table.Controls.Add(nudMin);
            table.Controls.Add(new Label { Text = "Max value:", AutoSize = true });
            table.Controls.Add(nudMax);
            table.Controls.Add(new Label { Text = "Colour map:", AutoSize = true });
            table.Controls.Add(cmbColorMap);
            table.Controls.Add(chkHide);
            table.SetColumnSpan(chkHide, 2);
            table.Controls.Add(btnOK);
            table.Controls.Add(btnCancel);
            Controls.Add(table);
        }

        public StructExplorerSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                // For example, a stored 1 becomes 2, 300 becomes 256 and 16 stays 16.
                nudClasses.Value = Math.Max(nudClasses.Minimum, Math.Min(nudClasses.Maximum, settings.NumberOfColouringClasses));
                nudMin.Value = (decimal)settings.ZColorMinValue;
                nudMax.Value = (decimal)settings.ZColorMaxValue;
                chkHide.Checked = settings.ZColorHidePointsExceedingRange;
                // A fresh BindingContext makes the combo box bind its DataSource now, before the
                // form is shown, so that SelectedItem on the next line finds the item.
                cmbColorMap.BindingContext = new BindingContext();
                cmbColorMap.SelectedItem = settings.ZColorMap;
            }
        }

        private void Apply()
        {
            // The values are written into the object passed to Settings, with no copy in between.
            settings.NumberOfColouringClasses = (int)nudClasses.Value;
            settings.ZColorMinValue = (double)nudMin.Value;
            settings.ZColorMaxValue = (double)nudMax.Value;
            settings.ZColorHidePointsExceedingRange = chkHide.Checked;
            settings.ZColorMap = (HelperMethods.ColorMaps)cmbColorMap.SelectedItem;
        }
    }
}
