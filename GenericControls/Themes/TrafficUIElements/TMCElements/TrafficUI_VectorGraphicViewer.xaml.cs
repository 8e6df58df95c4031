    #region Using-Directives

// WPF
using System.Windows.Controls;

#endregion

namespace SmartFrame.WPF.Controls.Themes.TrafficUIElements.TMCElements
{
    /// <summary>
    /// Interaction logic for TrafficUI_VectorGraphicViewer.xaml
    /// </summary>
    public partial class TrafficUI_VectorGraphicViewer : UserControl
    {
        /// <summary>
        /// Constructor of the viewer
        /// </summary>
        public TrafficUI_VectorGraphicViewer()
        {
            // The view has no content of its own. The XAML declares only an empty UserControl.
            InitializeComponent();
        }
    }
}
