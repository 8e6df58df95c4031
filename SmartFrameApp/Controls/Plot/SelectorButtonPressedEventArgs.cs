/*
 * Carries the button whose click raised a DataSelectorBar selection event, exposed read-only as
 * PressedButton.
 */
using System;
using System.Windows.Forms;

namespace SmartFrame.App.Controls.Plot {
    public class SelectorButtonPressedEventArgs : EventArgs {
        public SelectorButtonPressedEventArgs(Button button) {
            this.button = button;
        }

        public Button PressedButton => this.button;

        #region Private Variables
        System.Windows.Forms.Button button = null;
        #endregion
    }
}
