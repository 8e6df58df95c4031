/*
 * Extends the integer up-down control to hold a float in ValueFloat, shown in the inherited text
 * box with NumberDecimals digits after the decimal point. Both property callbacks rewrite the text
 * and raise the inherited ValueChanged event. The buttons step by StepSize scaled down by the
 * decimal count and clamp to the inherited integer Minimum and Maximum. Typed text is parsed,
 * clamped and written back into ValueFloat.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Dezimales NumericUpDown control, das den Wert als float anzeigt.
    /// </summary>
    public class FloatNumericUpDown : NumericUpDown
    {
        public static readonly DependencyProperty ValueFloatProperty = DependencyProperty.Register("ValueFloat", typeof(float), typeof(FloatNumericUpDown), new PropertyMetadata(0f, OnValueFloatPropertyChanged));
        public float ValueFloat
        {
            set { SetValue(ValueFloatProperty, value); }
            get { return (float)GetValue(ValueFloatProperty); }
        }
        private static void OnValueFloatPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FloatNumericUpDown updown = source as FloatNumericUpDown;
            float value = (float)e.NewValue;
            // The text uses the current NumberDecimals, so 2.5 with two decimals shows as 2.50,
            // with the current culture's decimal separator.
            updown.tbValue.Text = string.Format(updown.getFormatString(updown.NumberDecimals), value);
            updown.RaiseValueChangedEvent();
        }


        public static readonly DependencyProperty NumberDecimalsProperty = DependencyProperty.Register("NumberDecimals", typeof(int), typeof(FloatNumericUpDown), new PropertyMetadata(1, OnNumberDecimalsPropertyChanged));
        public int NumberDecimals
        {
            set { SetValue(NumberDecimalsProperty, value); }
            get { return (int)GetValue(NumberDecimalsProperty); }
        }
        private static void OnNumberDecimalsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FloatNumericUpDown updown = source as FloatNumericUpDown;
            int value = (int)e.NewValue;
            // Reformats the unchanged ValueFloat with the new count, and raises ValueChanged even
            // though the number itself did not change.
            updown.tbValue.Text = string.Format(updown.getFormatString(value), updown.ValueFloat);
            updown.RaiseValueChangedEvent();
        }

        /// <summary>
        /// Builds a composite format with one zero per place, so 3 places gives {0:0.000}; zero or
        /// negative places add no zeros.
        /// </summary>
        private string getFormatString(int places)
        {
            string strFormat = "{0:0.";
            for (int i = 0; i < places; i++)
            {
                strFormat += "0";
            }
            strFormat += "}";

            return strFormat;
        }

        protected override void btnUpClick(object sender, RoutedEventArgs e)
        {
            float newValue = ValueFloat + this.calcDelta();
            // Overshoot is clamped to Maximum rather than refused, so 9.98 + 0.05 with Maximum 10
            // stores 10.
            ValueFloat = (newValue > this.Maximum) ? this.Maximum : newValue;
        }

        protected override void btnDownClick(object sender, RoutedEventArgs e)
        {
            float newValue = ValueFloat - this.calcDelta();
            ValueFloat = (newValue < this.Minimum) ? this.Minimum : newValue;
        }
        private float calcDelta()
        {
            float delta = (float)StepSize;
            if (this.NumberDecimals > 0)
            {
                // StepSize counts units of the last shown decimal: StepSize 5 with NumberDecimals
                // 2 gives 5 / 100 = 0.05; with zero or negative decimals the step is StepSize
                // itself.
                delta = (float)((float)StepSize / Math.Pow(10d, (double)NumberDecimals)); 
            }
            return delta;
        }

        protected override void tbTxtChanged(object sender, TextChangedEventArgs e)
        {
            float value = 0f;
            if (float.TryParse(tbValue.Text, out value))
            {
                // Clamps the parsed number into the integer bounds, so typing 150.5 with Maximum
                // 100 stores 100.
                value = Math.Max((float)Minimum, Math.Min((float)Maximum, value));
                if (ValueFloat != value)
                {
                    ValueFloat = value;
                }
            }
            else if (tbValue.Text.Length > 0 && tbValue.Text != "-")
            {
                // Empty text and a lone minus sign are left alone so a number can be typed from
                // scratch; other unparsable text is replaced by ValueFloat.ToString(), which
                // ignores NumberDecimals.
                tbValue.Text = ValueFloat.ToString();
            }
        }
    }
}
