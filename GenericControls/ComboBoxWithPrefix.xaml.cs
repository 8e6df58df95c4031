/*
 * A user control that shows a prefix label next to a combo box. It exposes a Prefix dependency
 * property whose change callback copies each new string into the lblPrefix label, so callers set
 * the label text through the property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ComboBoxWithPrefix.xaml
    /// </summary>
    public partial class ComboBoxWithPrefix : UserControl
    {
        #region statics
        /// <summary>
        /// The default "Prefix" is not pushed to the label by the callback, which WPF runs only
        /// when the value actually changes, so lblPrefix keeps its initial content until Prefix is
        /// set to something else.
        /// </summary>
        public static readonly DependencyProperty
            PrefixProperty = DependencyProperty.Register(
                "Prefix", typeof(string), typeof(ComboBoxWithPrefix),
                new PropertyMetadata("Prefix", OnPrefixPropertyChanged));
        #endregion

        #region Dependency Properties
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }

        #endregion

        #region Con-/ Destructors
        public ComboBoxWithPrefix()
        {
            InitializeComponent();
        }
        #endregion

        #region Dependency Property Delegates
        private static void OnPrefixPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (ComboBoxWithPrefix)source;
            control.lblPrefix.Content = (string)e.NewValue;
        }
        #endregion
    }
}
