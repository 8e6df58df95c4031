/*
 * Swaps the button background between an orange gradient and its normal brush when Emphasized is
 * set.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace SmartFrame.WPF.Controls
{
    public class ButtonWithEmphasis : Button
    {
        private static Brush standardBackground = null;
        private static Brush emphasisedBackground = new LinearGradientBrush(System.Windows.Media.Color.FromArgb(255, 238, 135, 00), System.Windows.Media.Color.FromArgb(128, 238, 135, 00), 0);

        public bool Emphasized
        {
            set
            {
                // The normal brush is cloned from the first instance whose Emphasized is set, and
                // then every instance shares it because the field is static.
                if (standardBackground == null)
                {
                    standardBackground = this.Background.Clone();
                }
                this.Background = value ? emphasisedBackground : standardBackground;

            }
        }
    }
}
