using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Combo box of ISelectableItem entries, each shown with a check box bound to IsSelected.
    /// Ticking or unticking an entry raises SelectionChanged.
    /// </summary>
    public class CheckedComboBox : ComboBox
    {
        public CheckedComboBox()
        {
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(CheckBox.ContentProperty, new Binding("Item"));
            check.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
            this.ItemTemplate = new DataTemplate() { VisualTree = check };
            this.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(this.OnItemChecked));
            this.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(this.OnItemChecked));
        }

        /// <summary>
        /// The ticked entries.
        /// </summary>
        public IEnumerable<ISelectableItem> SelectedItems
        {
            get { return this.Items.OfType<ISelectableItem>().Where(a => a.IsSelected).ToList(); }
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            CheckBox box = e.OriginalSource as CheckBox;
            ISelectableItem item = box == null ? null : box.DataContext as ISelectableItem;
            if (item == null)
            {
                return;
            }
            e.Handled = true;
            // The item is set here, so the handlers read the new state whatever the binding's update order.
            item.IsSelected = box.IsChecked == true;
            object[] changed = new object[] { item };
            object[] none = new object[0];
            this.RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, item.IsSelected ? none : changed, item.IsSelected ? changed : none));
        }
    }
}
