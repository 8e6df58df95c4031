/*
 * Provides a button-like control with two text properties for its enabled and disabled captions.
 * These default to "Enabled" and "Disabled" and can be overridden per instance or by binding. The
 * code-behind only registers these properties and loads the XAML. Any switching between the
 * captions, and any rotation, is left to the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SmartFrame.WPF.Controls;

public partial class RotatingIndicatorButton : UserControl
{
    #region TextEnabled
    /// <summary>
    /// The default caption "Enabled" applies until it is set or bound to another value.
    /// </summary>
    public static readonly DependencyProperty TextEnabledProperty =
            DependencyProperty.Register(
                "TextEnabled",
                typeof(string),
                typeof(RotatingIndicatorButton),
                new PropertyMetadata("Enabled"));

    public string TextEnabled
    {
        get
        {
            return (string)GetValue(TextEnabledProperty);
        }
        set
        {
            SetValue(TextEnabledProperty, value);
        }
    }
    #endregion // TextEnabled
    #region TextDisabled
    /// <summary>
    /// The default caption "Disabled" applies until it is set or bound to another value.
    /// </summary>
    public static readonly DependencyProperty TextDisabledProperty =
            DependencyProperty.Register(
                "TextDisabled",
                typeof(string),
                typeof(RotatingIndicatorButton),
                new PropertyMetadata("Disabled"));

    public string TextDisabled
    {
        get
        {
            return (string)GetValue(TextDisabledProperty);
        }
        set
        {
            SetValue(TextDisabledProperty, value);
        }
    }
    #endregion // TextDisabled

    public RotatingIndicatorButton()
    {
        InitializeComponent();
    }
}//class
