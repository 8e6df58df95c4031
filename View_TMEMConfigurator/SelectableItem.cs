/*
 * Wraps any object with a checked flag for check lists. Each setter raises a change notice for its
 * property so bound views update; the constructor sets the fields directly and raises none.
 */
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// An item of a check list with its checked state.
    /// </summary>
    public class SelectableItem : INotifyPropertyChangedImpl, ISelectableItem
    {
        private bool isSelected;
        private object item;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChanged(); }
        }

        public object Item
        {
            get { return item; }
            set { item = value; NotifyPropertyChanged(); }
        }

        public SelectableItem(object item, bool isSelected)
        {
            this.item = item;
            this.isSelected = isSelected;
        }

        public override string ToString()
        {
            // A null item shows as empty text.
            return item?.ToString() ?? string.Empty;
        }
    }
}
