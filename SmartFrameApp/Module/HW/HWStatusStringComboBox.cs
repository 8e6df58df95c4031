/*
 * A ComboBox that shows only a drop-down list of status strings and keeps one caller-supplied
 * change handler attached. The handler is detached while the item list is replaced and again when
 * the control is disposed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
/*
 * Creates HWstatus type combo box which lets to select available status strings.
 */
namespace SmartFrame.App.Module.HW
{
    public class HWStatusStringComboBox : ComboBox
    {
        private const int height = 16;
        EventHandler _changedEvent;

        public HWStatusStringComboBox(int width, EventHandler changedEvent) : base()
        {
            this.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Size = new System.Drawing.Size(width, this.Font.Height);
            this.SelectedItem = null;
            // Keeping the handler lets Dispose and UpdateDataSource remove exactly the delegate
            // that was added.
            this._changedEvent = changedEvent; //so we can unreference it
            this.SelectedValueChanged += this._changedEvent;

            this.FlatStyle = FlatStyle.System;
            this.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public new void Dispose()
        {
            this.SelectedValueChanged -= this._changedEvent;
            base.Dispose();
        }

        public void UpdateDataSource(string[] items)
        {
            // Clearing and reassigning DataSource can change the selected value, so the handler is
            // detached first. Without this, the caller would be notified of those internal
            // changes.
            this.SelectedValueChanged -= this._changedEvent;
            this.DataSource = null;
            this.DataSource = items;
            this.Refresh();
            this.SelectedValueChanged += this._changedEvent;
        }
    }
}
