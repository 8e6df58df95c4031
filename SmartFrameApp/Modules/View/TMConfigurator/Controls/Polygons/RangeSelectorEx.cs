/*
 * Pairs a range slider with two numeric boxes so a lower and an upper bound can be set by dragging
 * or by typing, with the two views kept in step. The properties forward to the slider and copy its
 * limits and values onto the boxes. The box handlers send typed values to the slider, and the
 * slider's change event sends dragged values back to the boxes. Values set from code pass through
 * HelperMethods.UpdateNUDValue together with the box's own change handler.
 */
using System;
using System.Windows.Forms;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Polygons  
{
    public partial class RangeSelectorEx : UserControl
    {
        public SmartFrame.App.Controls.RangeSelectorControl RangeSelectorControl 
        { 
            get { return this.rangeSelectorControl1; } 
            set { rangeSelectorControl1 = value; }
        }

        public string LabelText 
        {
            get { return lblRange.Text; }
            set { lblRange.Text = value;
                // The right box moves to 5 pixels past the label's new right edge, so a longer or
                // shorter label text does not overlap it.
                this.nudRightRange.Location = new System.Drawing.Point(this.lblRange.Bounds.Right + 5, nudRightRange.Location.Y);
            }
        }

        public RangeSelectorEx()
        {
            InitializeComponent();
        }

        public float RangeMin
        {
            get { return this.rangeSelectorControl1.RangeMin; }
            set { 
                this.rangeSelectorControl1.RangeMin = value;
                // Both boxes take the slider's minimum, so neither can hold a value below the
                // slider's range.
                this.nudLeftRange.Minimum = (decimal)this.rangeSelectorControl1.RangeMin;
                this.nudRightRange.Minimum = (decimal)this.rangeSelectorControl1.RangeMin;
            }
        }

        public float RangeMax
        {
            get { return this.rangeSelectorControl1.RangeMax; }
            set { 
                this.rangeSelectorControl1.RangeMax = value;
                this.nudLeftRange.Maximum = (decimal)this.rangeSelectorControl1.RangeMax;
                this.nudRightRange.Maximum = (decimal)this.rangeSelectorControl1.RangeMax;
            }
        }

        public float LeftRange 
        {
            get { return this.rangeSelectorControl1.LeftRange;}
            set {
                this.rangeSelectorControl1.LeftRange = value;
                HelperMethods.UpdateNUDValue(this.nudLeftRange, value, nudMin_ValueChanged);

            } 
        }

        public float RightRange
        {
            get { return rangeSelectorControl1.RightRange; }
            set { 
                rangeSelectorControl1.RightRange = value;
                HelperMethods.UpdateNUDValue(this.nudRightRange, value, nudMax_ValueChanged);
            }
        }

        /// <summary>
        /// Setting Minimum or Maximum can clamp a box's value and raise ValueChanged, so both
        /// handlers are detached before the slider's limits, digits and step are copied into the
        /// boxes.
        /// </summary>
        private void RangeSelectorEx_Load(object sender, EventArgs e)
        {
            this.nudLeftRange.ValueChanged -= nudMin_ValueChanged;
            this.nudRightRange.ValueChanged -= nudMax_ValueChanged;
            this.nudLeftRange.Minimum = (decimal)this.rangeSelectorControl1.RangeMin;
            this.nudLeftRange.Maximum = (decimal)this.rangeSelectorControl1.RangeMax;
            this.nudRightRange.Minimum = (decimal)this.rangeSelectorControl1.RangeMin;
            this.nudRightRange.Maximum = (decimal)this.rangeSelectorControl1.RangeMax;
            this.nudLeftRange.DecimalPlaces = this.rangeSelectorControl1.NumberOfDigits;
            this.nudRightRange.DecimalPlaces = this.rangeSelectorControl1.NumberOfDigits;
            // The step is one unit of the last shown digit: with NumberOfDigits 1, the increment
            // is 10^-1 = 0.1.
            this.nudLeftRange.Increment = (decimal)Math.Pow(10, -this.rangeSelectorControl1.NumberOfDigits);
            this.nudRightRange.Increment = this.nudLeftRange.Increment;

            HelperMethods.UpdateNUDValue(this.nudLeftRange, this.rangeSelectorControl1.LeftRange, nudMin_ValueChanged);
            HelperMethods.UpdateNUDValue(this.nudRightRange, this.rangeSelectorControl1.RightRange, nudMax_ValueChanged);
        }

        private void nudMin_ValueChanged(object sender, EventArgs e)
        {
            float newValue = (float)nudLeftRange.Value;
            // A left value typed above the right bound snaps back to that bound; for example, with
            // the right bound at 60, typing 75 puts 60 back in the box, and the slider is not
            // updated on this pass.
            if (newValue > RightRange)
            {
                nudLeftRange.Value = (decimal)RightRange;
            }
            else 
            {
                rangeSelectorControl1.LeftRange = newValue;
            }
        }

        private void nudMax_ValueChanged(object sender, EventArgs e)
        {
            float newValue = (float)nudRightRange.Value;
            // This is the mirror of the left check: a right value below the left bound snaps up to
            // it, so the right bound never ends below the left.
            if (newValue < rangeSelectorControl1.LeftRange)
            {
                nudRightRange.Value = (decimal)rangeSelectorControl1.LeftRange;
            }
            else 
            {
                rangeSelectorControl1.RightRange = newValue;
            }
        }

        /// <summary>
        /// After a drag, both slider values are copied back into the boxes.
        /// </summary>
        private void rangeSelectorControl1_RangeValuesChanged(object sender, EventArgs e)
        {
            HelperMethods.UpdateNUDValue(nudLeftRange, rangeSelectorControl1.LeftRange, nudMin_ValueChanged);
            HelperMethods.UpdateNUDValue(nudRightRange, rangeSelectorControl1.RightRange, nudMax_ValueChanged);
        }
    }
}
