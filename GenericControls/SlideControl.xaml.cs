/*
 * User control pairing a label with a slider; Init sets the label from a prefix and sets a
 * starting value clamped to the slider's range.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for SlideControl.xaml
    /// </summary>
    public partial class SlideControl : UserControl
    {
        public SlideControl()
        {
            InitializeComponent();
        }
        
        public void Init(string prefix, double defValue)
        {
            // A null prefix hides the label, while an empty string leaves the label's XAML content
            // and visibility unchanged.
            if (!string.IsNullOrEmpty(prefix))
            {
                this.Prefix.Content = prefix;
            }
            else if (prefix == null)
            {
                this.Prefix.Visibility = Visibility.Collapsed;
            }

            // With a range of 0 to 10, a default of 15 becomes 10 and -3 becomes 0.
            if (this.Slider.Minimum > defValue)
            {
                defValue = this.Slider.Minimum;
            }
            else if (this.Slider.Maximum < defValue)
            {
                defValue = this.Slider.Maximum;
            }

            this.Slider.Value = defValue;                        
        }
       
    }
}
