/*
 * A WinForms numeric up-down that stores float-based delegates typed on T and a DoConversion flag;
 * this class itself does not read the flag or call either delegate.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Controls.Relay
{
    using System;
    using System.Windows.Forms;

    public class NumericUpDownEx<T> : NumericUpDown
    {
        private Action<float, T> propertySetAction;

        private Func<T, float> propertyDistinctFunc;

        public bool DoConversion { get; set; }

        public Action<float, T> PropertySetAction
        {
            get { return this.propertySetAction; }
            set { this.propertySetAction = value; }
        }

        public Func<T, float> PropertyDistinctFunc
        {
            get { return this.propertyDistinctFunc; }
            set { this.propertyDistinctFunc = value; }
        }
    }
}
