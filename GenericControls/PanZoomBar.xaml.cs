/*
 * Loads the bar's XAML-defined content and adds no behavior in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls;

public partial class PanZoomBar : UserControl
{
    public PanZoomBar()
    {
        InitializeComponent();
    }
}//class
