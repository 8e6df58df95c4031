/*
 * Shows a modal WPF dialog that edits a caller-supplied FilteredTargetSettings list, with one tab
 * per filter plus a final tab that the code treats as an "add" tab rather than a filter.
 * EditFilterSettings builds the window through Create, which fills the tabs in Init. Switching
 * tabs or pressing OK runs each editor's CheckValues, and the doNotCheck flag suppresses that
 * check while the code moves the selection itself. OK clears the caller's list and refills it from
 * the editors, so the list is changed only when the dialog is accepted.
 */
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Interop;


namespace SmartFrame.Modules.DataPro.UMRR.Helper
{
    public partial class TargetFilterControl : Window
    {
        bool UseSymbolDefinition { get; set; } = true;
        private FilteredTargetSettings filters = null;

        private TargetFilterControl()   // use Create()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Returns false when Create fails, for example on a null or empty list; otherwise returns
        /// what ShowDialog reports, which is true only when btnOK_Click sets DialogResult.
        /// </summary>
        public static bool EditFilterSettings(string name, FilteredTargetSettings filterSettings, bool useSymbolDefinition = true)
        {
            TargetFilterControl FSCtrl = Create(name, filterSettings, useSymbolDefinition);

            if (FSCtrl == null) return false;
            FSCtrl.Title += FSCtrl.name;

            // Keyboard interop and a Win32 owner handle are needed because this WPF window is
            // opened from the WinForms MainForm, which it then stays in front of.
            ElementHost.EnableModelessKeyboardInterop(FSCtrl);
            WindowInteropHelper winHelper = new WindowInteropHelper(FSCtrl);
            winHelper.Owner = MainForm.Instance.Handle;

            return FSCtrl.ShowDialog().Value;

        }

        string name = string.Empty;
        static TargetFilterControl Create(string name, FilteredTargetSettings filterSettings, bool useSymbolDefinition = true)
        {
            try
            {
                // An empty list is rejected, so Init always creates at least one filter tab and
                // getChoosenFields has a first filter to read from.
                if (filterSettings == null || !filterSettings.Any()) return null;

                TargetFilterControl ctrl = new TargetFilterControl()
                {
                    filters = filterSettings,
                    name = name,
                    UseSymbolDefinition = useSymbolDefinition
                };
                ctrl.Init();
                return ctrl;
            }
            catch { }

            return null;

        }
        /// <summary>
        /// While true, TabControl_SelectionChanged ignores selection changes, so filling the tabs
        /// cannot trigger the creation of a new filter.
        /// </summary>
        private bool inInit = false;
        private void Init()
        {
            try
            {
                inInit = true;

                foreach (var filter in filters)
                {
                    // Each filter is inserted just before the last tab, so the "add" tab stays
                    // last and the filters keep their list order.
                    InsertAt(Filters.Items.Count - 1, filter);
                }
                AdjustRemoveBtn();

                Filters.SelectedIndex = 0;

                // The validation handler is attached only after the first tab is selected, so the
                // initial selection is not checked.
                Filters.Items.CurrentChanging += Items_CurrentChanging;
            }
            catch { throw; }
            finally
            {
                inInit = false;
            }
        }

        private void FCtrl_FilterChanged(object sender, EventArgs e)
        {
            FilterEditControl fCtrl = sender as FilterEditControl;
            TabItem item = fCtrl?.Parent as TabItem;
            if (item == null) return;

            item.Header = fCtrl.FilterName.Input.Text;
        }

        private void FCtrl_RemoveFilter(object sender, EventArgs e)
        {
            for (int i = 0; i < Filters.Items.Count - 1; ++i)
            {
                if ((Filters.Items[i] as TabItem).Content.Equals(sender))
                {
                    try
                    {
                        doNotCheck = true;
                        // Selection moves to the previous tab, or to index 1 when the first tab is
                        // removed, because index 1 becomes index 0 after RemoveAt.
                        Filters.SelectedIndex = (i > 0) ? (i - 1) : 1;
                    }
                    finally { doNotCheck = false; }

                    // Runs before RemoveAt, so the count still includes the tab being removed,
                    // hence the threshold of 3. With two filters plus the "add" tab (3 items), the
                    // remaining filter's remove button is hidden, which keeps at least one filter.
                    AdjustRemoveBtn(true, (i > 0) ? 0 : 1);
                    Filters.Items.RemoveAt(i);

                    return;

                }
            }
        }
        bool doNotCheck = false;
        /// <summary>
        /// Fires before a tab switch. When the editor being left fails CheckValues, the switch is
        /// cancelled and that tab is selected again.
        /// </summary>
        private void Items_CurrentChanging(object sender, System.ComponentModel.CurrentChangingEventArgs e)
        {
            if (doNotCheck) return;

            if (e.IsCancelable)
            {
                TabItem item = ((ICollectionView)sender).CurrentItem as TabItem;
                FilterEditControl ctrl = item?.Content as FilterEditControl;

                TabItem current = Filters.SelectedItem as TabItem;

                if (ctrl != null && current != null)
                {

                    if (!ctrl.CheckValues())
                    {
                        e.Cancel = true;
                        Filters.SelectedItem = item;
                    }
                }
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inInit) return;

            int index = Filters.Items.Count - 1;

            TabItem item = Filters.Items[index] as TabItem;
            if (item == null) return;

            // A new filter is created only when the "add" tab becomes selected. With name "X" and
            // two filters, index is 2, so the new filter is "X#2". It takes its field names from
            // the first filter and is then selected in place of the "add" tab.
            if (item.Equals(e.AddedItems[0]))
            {
                if (InsertAt(index, TargetFilter.Create($"{name}#{index}", getChoosenFields())))
                {
                    Filters.SelectedIndex = index;
                    AdjustRemoveBtn();
                }
            }

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            // Every editor is validated before anything is written. The first one that fails is
            // selected and the dialog stays open.
            for (int i = 0; i < Filters.Items.Count - 1; ++i)
            {
                FilterEditControl ctrl = (Filters.Items[i] as TabItem)?.Content as FilterEditControl;
                if (ctrl != null)
                {
                    if (!ctrl.CheckValues())
                    {
                        try
                        {
                            doNotCheck = true;
                            Filters.SelectedIndex = i;
                        }
                        finally { doNotCheck = false; }


                        return;
                    }
                }
            }

            filters.Clear();
            for (int i = 0; i < Filters.Items.Count - 1; ++i)
            {
                FilterEditControl ctrl = (Filters.Items[i] as TabItem)?.Content as FilterEditControl;
                if (ctrl != null)
                {
                    TargetFilter filter = new TargetFilter();

                    // Only filters that UpdateValues accepts are kept, so the result can hold
                    // fewer filters than there are tabs.
                    if (ctrl.UpdateValues(filter))
                        filters.Add(filter);
                }
            }

            foreach (var filter in filters)
                filter.UpdateFilter = true;


            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private bool InsertAt(int pos, TargetFilter filter)
        {
            if (filter == null || pos >= Filters.Items.Count) return false;


            FilterEditControl fCtrl = new FilterEditControl(filter);
            if (fCtrl == null) return false;

            fCtrl.RemoveFilter += new EventHandler(FCtrl_RemoveFilter);
            fCtrl.FilterChanged += new EventHandler(FCtrl_FilterChanged);

            // Collapsing the symbol definition section hides it completely when the caller passes
            // false.
            if (!UseSymbolDefinition)
                fCtrl.SymbolDefinition.Visibility = Visibility.Collapsed;

            TabItem newFilter = new TabItem();
            newFilter.Content = fCtrl;
            newFilter.Header = filter.Name;
            Filters.Items.Insert(pos, newFilter);

            return true;
        }

        private void AdjustRemoveBtn(bool isRemoving = false, int pos = 0)
        {
            FilterEditControl fCtrl = (Filters.Items[pos] as TabItem)?.Content as FilterEditControl;

            // Only the editor at pos is adjusted. Without a removal, its button is visible once
            // more than one filter exists.
            if (fCtrl != null)
                fCtrl.RemoveBtn.Visibility = (Filters.Items.Count > (isRemoving ? 3 : 2)) ? Visibility.Visible : Visibility.Hidden;
        }


        private List<string> getChoosenFields()
        {
            List<string> fieldNames = new List<string>();
            try
            {
                // Any exception, such as a first filter with no field list, is swallowed, and
                // whatever names were gathered so far are returned.
                foreach (FieldFilterValue value in filters[0].FieldValueFilters)
                {

                    fieldNames.Add(value.Name);
                }
            }
            catch { }

            return fieldNames;
        }
    }

}
