/*
 * A button-style WinForms toggle tied to a lane, measurement line and measurement point. It shows
 * green when unchecked and dark red when checked. Left and right mouse presses are turned into
 * single- or multi-selection events for whoever handles them.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Controls.Relay
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class MeasPointCheckBox : CheckBox
    {
        public int Lane { get; set; }

        public int MeasLine { get; set; }

        public int MeasPoint { get; set; }

        public bool All { get; set; }

        public MeasPointCheckBox(int lane, int measLine, int measPoint, bool all, int width, EventHandler checkChanged)
            : this(lane, measLine, measPoint, all, width, checkChanged, null, string.Empty)
        {
        }

        /// <summary>
        /// Delegates to the full constructor with no multi-selection handler, not checked, and with
        /// checkChanged passed on in the third handler slot.
        /// </summary>
        public MeasPointCheckBox(int lane, int measLine, int measPoint, bool all, int width, EventHandler checkChanged, EventHandler singleSelectionClicked, string prefix)
            : this(lane, measLine, measPoint, all, width, null, singleSelectionClicked, checkChanged, prefix, false)
        {
        }

        public MeasPointCheckBox(int lane, int measLine, int measPoint, bool all, int width, EventHandler multiSelectionClicked, EventHandler singleSelectionClicked, EventHandler checkChanged, string prefix, bool isChecked)
        {
            this.All = all;
            this.Lane = lane;
            this.MeasLine = measLine;
            this.MeasPoint = measPoint;
            this.Appearance = Appearance.Button;
            // The initial colour follows the initial state; this class does not update it later
            // when Checked changes.
            this.BackColor = isChecked ? Color.DarkRed : Color.Green;
            this.Checked = isChecked;

            this.ForeColor = Color.White;
            // For a non-"all" box, prefix "P" with point 3 gives the text "P3"; the "all" box uses
            // a resource string instead.
            this.Text = all ? DalraVio.Properties.Resources.stringAll : prefix + measPoint.ToString();
            this.Width = width;
            this.Height = 21;
            this.TextAlign = ContentAlignment.MiddleCenter;
            this.Margin = new Padding(1);
            this.CheckedChanged += checkChanged;
            // Without a CheckedChanged handler, clicks do not toggle the box, so it only raises
            // the selection events.
            this.AutoCheck = checkChanged != null;
            this.MouseDown += MeasPointCheckBox_MouseDown;
            this.SingleSelectionClick += singleSelectionClicked;
            this.MultiSelectionClick += multiSelectionClicked;
        }

        public event EventHandler MultiSelectionClick;
        public event EventHandler SingleSelectionClick;

        /// <summary>
        /// A left press with exactly Control held raises MultiSelectionClick, and any other left
        /// press (Ctrl+Shift included) raises SingleSelectionClick. A right press raises
        /// MultiSelectionClick, but only when it has a handler.
        /// </summary>
        private void MeasPointCheckBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (ModifierKeys == Keys.Control)
                {
                    if (this.MultiSelectionClick != null)
                    {
                        this.MultiSelectionClick(sender, e);
                    }
                }
                else
                {
                    if (this.SingleSelectionClick != null)
                    {
                        this.SingleSelectionClick(sender, e);
                    }
                }
            }

            if (e.Button == MouseButtons.Right && this.MultiSelectionClick != null)
            {
                this.MultiSelectionClick(sender, e);
            }
        }

        private void MeasPointCheckBox_MouseClick(object sender, MouseEventArgs e)
        {
        }
    }
}
