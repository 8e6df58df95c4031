/*
 * Declares a Label subclass whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
namespace SmartFrame.WPF.Controls {
    using SmartFrame.Basic;
    using SmartFrame.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LongInfoText.xaml
    /// </summary>
    public partial class LongInfoText : Label {
        public LongInfoText() {
            InitializeComponent();
        }
    }
}
