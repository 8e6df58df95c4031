/*
 * A radio button carrying a key label and a description label, with the description hidden from
 * construction until InfoVisible is set true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for RadioButtonInfo.xaml
    /// </summary>
    public partial class RadioButtonInfo : RadioButton
    {
        public RadioButtonInfo()
        {
            InitializeComponent();
            InfoVisible = false;
        }

        public void setContent(string key, string dscr, Brush foreground)
        {
            lblKey.Content = key;
            lblDescription.Content = dscr;
            lblKey.Foreground = foreground;
            lblDescription.Foreground = foreground;
        }

        /// <summary>
        /// Key and Description are plain stored values; setContent writes the labels directly and
        /// neither reads nor sets them.
        /// </summary>
        public string Key { get; set; }
        public string Description { get; set; }

        public bool InfoVisible
        {
            set { this.lblDescription.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
