/*
 * A WinForms check box that stores two delegates typed on T: one takes the checked state along
 * with a T, and one reads a bool from a T. This class never invokes either delegate.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Controls.Relay
{
    using System;
    using System.Windows.Forms;

    public class CheckBoxEx<T> : CheckBox
    {
        private Action<bool, T> propertySetAction;

        private Func<T, bool> propertyDistinctFunc;

        public Action<bool, T> PropertySetAction
        {
            get { return this.propertySetAction; }
            set { this.propertySetAction = value; }
        }

        public Func<T, bool> PropertyDistinctFunc
        {
            get { return this.propertyDistinctFunc; }
            set { this.propertyDistinctFunc = value; }
        }
    }
}
