/*
 * Turns a WPF TreeView into a multi-selection tree. The chosen TreeViewItem containers are kept in
 * a private set and shown by painting their background, while the TreeView's own single-item
 * selection is cleared each time it changes. Items are addressed by index paths from the root:
 * getPath builds them, getViewItem resolves them and ComparePath orders them. The mouse handler
 * uses these paths to apply select or deselect to a clicked item, its descendants and, with Shift,
 * the items between it and LastSelected. Lookups only see items whose containers are generated, so
 * several helpers expand a subtree to realize its children and collapse it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.Basic;

namespace SmartFrame.WPF.Controls
{
    public class MultiselectTreeView : TreeView, IndexableItemSelector<IList<int>>, ItemView<TreeViewItem>, PrePreviewLeftButtonOwner
    {
        /// <summary>
        /// The current multi-selection. Only select adds to it, only deselect removes single
        /// entries and RemoveAll clears it; each member also carries the light blue background.
        /// </summary>
        private HashSet<TreeViewItem> selectedItems = new HashSet<TreeViewItem>();
        /// <summary>
        /// Anchor for Shift range selection and the source of SelectedIndex; it is set through
        /// LastSelected so the change event fires.
        /// </summary>
        private TreeViewItem lastSelected;
        /// <summary>
        /// Shared empty path meaning "nothing"; Unselected, SelectedIndex and GetIndex return this
        /// same list instance.
        /// </summary>
        private static List<int> noneSelected = new List<int>();

        public IList<int> Unselected { get { return noneSelected; } }

        /// <summary>
        /// Null and empty paths compare equal, so either counts as no selection.
        /// </summary>
        public bool SameIndex(IList<int> i1, IList<int> i2)
        {
            return ComparePath(i1, i2) == 0;
        }

        /// <summary>
        /// Reports and sets only the anchor item, not the whole multi-selection held in
        /// selectedItems.
        /// </summary>
        public IList<int> SelectedIndex
        {
            get
            {
                return LastSelected != null
                    ? getPath(LastSelected, ItemContainerGenerator)
                    : noneSelected;
            }
            set
            {
                // A null or empty path clears the anchor and the native IsSelected flag of the
                // TreeView's SelectedItem; selectedItems is left untouched.
                if (value == null || !value.Any())
                {
                    LastSelected = null;
                    TreeViewItem vi = getViewItem(SelectedItem, ItemContainerGenerator);
                    if (vi != null) vi.IsSelected = false; // deselect last selected item in case value == null
                }
                else
                {
                    // A path that doesn't resolve to a realized container leaves LastSelected
                    // null.
                    LastSelected = getViewItem(value, ItemContainerGenerator);
                    if (LastSelected != null) LastSelected.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Returns the data item only when the container exists and its DataContext is a
        /// targetType, otherwise null.
        /// </summary>
        public object GetItem(IList<int> path, Type targetType)
        {
            TreeViewItem tvi = getViewItem(path, ItemContainerGenerator);
            return tvi != null && targetType.IsInstanceOfType(tvi.DataContext) ? tvi.DataContext : null;
        }

        public IList<int> GetIndex(object item)
        {
            TreeViewItem tvi = getViewItem(item, ItemContainerGenerator);
            return tvi == null ? noneSelected : getPath(tvi, ItemContainerGenerator);
        }

        public IList<IList<int>> SelectedIndices
        {
            get
            {
                List<IList<int>> result = new List<IList<int>>();
                // GetIndex receives the container itself, which getViewItem passes through
                // unchanged, so only getPath does work; an item no longer found gives an empty
                // path and is left out.
                foreach (TreeViewItem dvi in selectedItems) {
                    IList<int> path = GetIndex(dvi);
                    if (path.Any()) result.Add(path);
                }
                return result;
            }
            set
            {
                // Adds to the current selection without clearing it; unresolved paths give null,
                // which select ignores.
                foreach (IList<int> path in value) {
                    select(getViewItem(path, ItemContainerGenerator));
                }
            }
        }

        /// <summary>
        /// When set, this form shows a wait cursor while a Shift range selection runs, and its
        /// previous cursor is restored afterwards.
        /// </summary>
        public System.Windows.Forms.Form OwnerForm { get; set; }

        public TreeViewItem GetViewItem(object item)
        {
            return getViewItem(item, ItemContainerGenerator);
        }

        public object GetDataItem(TreeViewItem viewItem, Type targetType)
        {
            return viewItem != null && targetType.IsInstanceOfType(viewItem.DataContext)
                ? viewItem.DataContext
                : null;
        }

        public TreeViewItem GetViewItemUnderCursor()
        {
            return getViewItemUnderCursor(ItemContainerGenerator);
        }

        public void RemoveAll()
        {
            // Selection state is cleared first so no removed containers stay in selectedItems or
            // LastSelected.
            LastSelected = null;
            selectedItems.Clear();
            RemoveAll(Items);
        }

        private static void RemoveAll(ItemCollection items)
        {
            // Expects every entry to be a TreeViewItem. Walking backwards keeps RemoveAt from
            // shifting indices still to be visited, and each child collection is emptied first,
            // depth first.
            for (int i = items.Count - 1; i >= 0; i--) {
                TreeViewItem tv = items[i] as TreeViewItem;
                RemoveAll(tv.Items);
                tv.Items.Clear();
                items.RemoveAt(i);
            }
        }

        public void BringIntoView(object item)
        {
            TreeViewItem tvi = getViewItem(item, ItemContainerGenerator);
            if (tvi != null) tvi.BringIntoView();
        }

        public void CollapseAllItems()
        {
            // Only top-level containers that already exist are visited; collapseRecursive handles
            // their descendants.
            for (int i = 0; i < ItemContainerGenerator.Items.Count; i++) {
                TreeViewItem tvi = ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (tvi != null)
                    collapseRecursive(tvi);
            }
        }

        public void ExpandAllItems()
        {
            for (int i = 0; i < ItemContainerGenerator.Items.Count; i++) {
                TreeViewItem tvi = ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (tvi != null)
                    tvi.ExpandSubtree();
            }
        }

        [System.ComponentModel.Category("Behavior")]
        public event RoutedPropertyChangedEventHandler<object> LastSelectedChanged;

        public TreeViewItem LastSelected {
            get => lastSelected;
            set {
                // LastSelectedChanged is raised only on an actual change and carries the previous
                // and new containers.
                if (object.Equals(lastSelected, value))
                return;
                object oldValue = lastSelected;
                lastSelected = value;
                LastSelectedChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, lastSelected));
            }
        }

        public bool IsSelected(TreeViewItem tVI)
        {
            return selectedItems.Contains(tVI);
        }

        public IList<T> GetSelectedItems<T>()
        {
            List<T> result = new List<T>();
            foreach (TreeViewItem tv in selectedItems) {
                // Collects the DataContext of each selected container that is a T.
                if (tv.DataContext is T) result.Add((T)tv.DataContext);
            }
            return result;
        }

        public IList<T> GetItems<T>()
        {
            List<T> result = new List<T>();
            // Covers collapsed branches too, because getItems expands them temporarily.
            getItems(result, ItemContainerGenerator);
            return result;
        }

        public void Select(object item, bool clearPreviousSelection = false)
        {
            if (clearPreviousSelection) {
                // Enumerates a copy because deselect removes from selectedItems during the loop.
                foreach (TreeViewItem tv in selectedItems.ToList()) {
                    deselect(tv);
                }
            }

            select(getViewItem(item, ItemContainerGenerator));
        }

        public void Deselect(object item)
        {
            deselect(getViewItem(item, ItemContainerGenerator));
        }

        public void InvertSelectedState(object item)
        {
            invertSelectedState(getViewItem(item, ItemContainerGenerator));
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            // The native IsSelected flag is cleared right after the TreeView's selected item
            // changes, so the built-in single-selection highlight does not stay. The visible
            // selection is the brush set by select.
            base.OnSelectedItemChanged(e);
            TreeViewItem currentViewItem = getViewItem(SelectedItem, ItemContainerGenerator);
            if (currentViewItem != null) currentViewItem.IsSelected = false;
        }

        public event MouseButtonEventHandler PrePreviewMouseLeftButtonDown;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try {
                PrePreviewMouseLeftButtonDown?.Invoke(this, e);

                // Clicks on the expander glyph (a Path, or a Border inside the ToggleButton) only
                // expand or collapse; the finally block still passes the click to the base
                // handler.
                if (e.OriginalSource is System.Windows.Shapes.Path || (e.OriginalSource is System.Windows.Controls.Border && WPFUtils.FindAncestor<System.Windows.Controls.Primitives.ToggleButton>(e.OriginalSource as UIElement) != null))
                    return; // expand/collapse button was clicked. do not select item or change background color

                TreeViewItem item = WPFUtils.FindAncestor<TreeViewItem>(e.OriginalSource as UIElement);
                if (item == null) return;
                item.Focus();

                // A plain click starts a new selection; Ctrl or Shift keeps the existing one.
                if (!CtrlPressed && !ShiftPressed) {
                    foreach (var tv in selectedItems.ToList()) {
                        deselect(tv);
                    }
                }

                // The action follows the clicked item's current state, so Ctrl-click toggles it
                // and a Shift range follows suit. Example: Shift-click on an already selected item
                // deselects LastSelected, the items between, the clicked item and their
                // descendants.
                var Do = IsSelected(item) ? (Action<TreeViewItem>)deselect : select;

                if (ShiftPressed && LastSelected != null) {
                    System.Windows.Forms.Cursor previous = OwnerForm?.Cursor;
                    try {
                        if (OwnerForm != null) OwnerForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        // LastSelected and its descendants first, then the items strictly between
                        // the two limits. The clicked item is handled by executeFor below whether
                        // or not Shift is down.
                        executeFor(LastSelected, Do);
                        passBetween(LastSelected, item, Do);
                    } finally {
                        if (OwnerForm != null) OwnerForm.Cursor = previous;
                    }
                }

                executeFor(item, Do);

                // The clicked item becomes the anchor for the next Shift click, and its native
                // flag is set to match the custom selection.
                LastSelected = item;
                item.IsSelected = IsSelected(item);
            } catch {
            } finally {
                // Runs after the early returns above and after any exception swallowed by the
                // empty catch.
                base.OnPreviewMouseLeftButtonDown(e);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // TreeViewItem uses the keypad plus and minus keys to expand and collapse. Inside a
            // TextBox the character is inserted at the caret instead, and the key is marked
            // handled so the tree does not act on it.
            if (e.Key == Key.Add || e.Key == Key.Subtract) {
                if (e.OriginalSource is TextBox tB) {
                    int caretIdx = tB.CaretIndex;
                    tB.Text = tB.Text.Insert(caretIdx, e.Key == Key.Add ? "+" : "-");
                    tB.CaretIndex = caretIdx + 1;
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Applies Do to item and its realized descendants by passing over the range from item's
        /// path to its next sibling's path, both exclusive. Example: item [1,2] gives the range
        /// [1,2] to [1,3], which covers only [1,2,...] entries.
        /// </summary>
        private void executeFor(TreeViewItem item, Action<TreeViewItem> Do)
        {
            if (item == null) return;

            Do(item);

            List<int> itemPath = getPath(item, ItemContainerGenerator);
            if (itemPath.Any()) {
                List<int> followingItemPath = new List<int>(itemPath);
                followingItemPath[followingItemPath.Count - 1]++;

                passBetween(itemPath, followingItemPath, Do);
            }
        }

        private void passBetween(TreeViewItem tvLimit1, TreeViewItem tvLimit2, Action<TreeViewItem> Do)
        {
            List<int> path1 = getPath(tvLimit1, ItemContainerGenerator), path2 = getPath(tvLimit2, ItemContainerGenerator);
            // A negative result means path1 lies after path2, so the swap puts the earlier limit
            // first; equal limits do nothing.
            int comp = ComparePath(path1, path2);
            if (comp == 0) return;
            if (0 > comp) OpUtil.Swap(ref path1, ref path2);
            passBetween(path1, path2, Do);
        }

        private void passBetween(List<int> startPath, List<int> endPath, Action<TreeViewItem> Do)
        {
            passBetween(startPath, endPath, Do, new List<int>(), ItemContainerGenerator);
        }

        /// <summary>
        /// Depth-first walk of realized containers under currPath that calls Do on each item
        /// strictly after startPath and strictly before endPath. A child is entered when its next
        /// sibling's path currPath+[i+1] is after startPath, meaning its subtree can reach past the
        /// start; the loop stops at the first index at or after endPath. Example with start [0] and
        /// end [2]: item 0 is skipped but its children are visited, item 1 and its children are
        /// visited, and the loop stops at 2.
        /// </summary>
        private void passBetween(List<int> startPath, List<int> endPath, Action<TreeViewItem> Do, List<int> currPath, ItemContainerGenerator container)
        {
            for (int i = 0; i < container.Items.Count; i++) {
                List<int> selectablePath = new List<int>(currPath) { i + 1 };
                if (0 > ComparePath(selectablePath, startPath)) {
                    selectablePath[selectablePath.Count - 1] = i;
                    if (0 >= ComparePath(selectablePath, endPath)) {
                        break;
                    } else if (container.ContainerFromIndex(i) is TreeViewItem tvi) {
                        // startPath itself and its ancestors fail this test, so they are only
                        // descended into.
                        if (0 > ComparePath(selectablePath, startPath))
                            Do(tvi);
                        passBetween(startPath, endPath, Do, selectablePath, tvi.ItemContainerGenerator);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only this item, not its descendants, which callers reach through executeFor.
        /// </summary>
        private void deselect(TreeViewItem treeViewItem)
        {
            if (treeViewItem != null) {
                treeViewItem.Background = System.Windows.Media.Brushes.White;
                treeViewItem.Foreground = System.Windows.Media.Brushes.Black;
                selectedItems.Remove(treeViewItem);
            }
        }

        private void select(TreeViewItem treeViewItem)
        {
            // Selecting an item also selects each descendant, recursively, after ExpandSubtree has
            // realized their containers.
            if (treeViewItem != null) {
                treeViewItem.Background = System.Windows.Media.Brushes.LightSkyBlue;
                treeViewItem.Foreground = System.Windows.Media.Brushes.Black;
                // An item that is already selected is only repainted, so the descendant walk runs
                // once per newly selected item.
                if (!IsSelected(treeViewItem)) {
                    treeViewItem.IsSelected = true;
                    selectedItems.Add(treeViewItem);

                    //select all descendants
                    bool alreadyExpanded = treeViewItem.IsExpanded;
                    treeViewItem.ExpandSubtree();
                    for (int i = 0; i < treeViewItem.ItemContainerGenerator.Items.Count; i++) {
                        TreeViewItem descendant = treeViewItem.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                        if (descendant != null)
                            select(descendant);
                    }
                    // collapseRecursive collapses the whole subtree, including descendants that
                    // were expanded before.
                    if (!alreadyExpanded) collapseRecursive(treeViewItem);
                }
            }
        }

        private void invertSelectedState(TreeViewItem tVI)
        {
            if (tVI == null) return;
            if (IsSelected(tVI)) deselect(tVI);
            else                 select(tVI);
        }

        /// <summary>
        /// Returns a positive value when p1 comes before p2 in tree order, a negative one when it
        /// comes after, and 0 when they are equal. A parent precedes its children because an empty
        /// remainder ranks before a non-negative index. Example: for [1,2] and [1,5] the shared 1
        /// is dropped and 5 - 2 = 3, so [1,2] comes first; [1] and [1,0] reduce to empty and [0],
        /// which returns 1.
        /// </summary>
        private static int ComparePath(IList<int> p1, IList<int> p2)
        {
            //null < number
            if (p1 == null || !p1.Any()) {
                if (p2 == null || !p2.Any())
                    return 0;
                else if (0 <= p2[0])
                    return 1;
                else
                    return -1;
            }
            if (p2 == null || !p2.Any()) {
                if (0 <= p1[0])
                    return -1;
                else
                    return 1;
            }
            int comparison = p2[0] - p1[0];
            if (comparison != 0) return comparison;
            // Copies are trimmed, so the caller's lists are not changed.
            p1 = p1.ToList();
            p1.RemoveAt(0);
            p2 = p2.ToList();
            p2.RemoveAt(0);
            return ComparePath(p1, p2);
        }

        private static TreeViewItem getViewItem(object item, ItemContainerGenerator container)
        {
            // A TreeViewItem is returned as is. A data item is looked up at this level first, then
            // depth first in the realized child containers.
            if (item == null || item is TreeViewItem)
                return item as TreeViewItem;

            if (container.Items.Contains(item))
                return container.ContainerFromItem(item) as TreeViewItem;

            for (int i = 0; i < container.Items.Count; i++) {
                if (container.ContainerFromIndex(i) is TreeViewItem tvi) {
                    tvi = getViewItem(item, tvi.ItemContainerGenerator);
                    if (tvi != null) return tvi;
                }
            }
            return null;
        }

        private static TreeViewItem getViewItem(IList<int> path, ItemContainerGenerator container)
        {
            // Follows the path one index per level and returns null when any level has no realized
            // container.
            if (path == null || !path.Any()) return null;
            TreeViewItem result = container.ContainerFromIndex(path[0]) as TreeViewItem;
            if (path.Count == 1 || result == null) return result;

            path = path.ToList(); path.RemoveAt(0);
            return getViewItem(path, result.ItemContainerGenerator);
        }

        private static TreeViewItem getViewItemUnderCursor(ItemContainerGenerator container)
        {
            // Children are tested before their parent, so the deepest item passing the check wins
            // over an ancestor that contains it.
            for (int i = 0; i < container.Items.Count; i++) {
                if (container.ContainerFromIndex(i) is TreeViewItem tvi) {
                    if (tvi.ItemContainerGenerator.Items.Any()) {
                        TreeViewItem tvItemUnderCursor = getViewItemUnderCursor(tvi.ItemContainerGenerator);
                        if (tvItemUnderCursor != null) return tvItemUnderCursor;
                    }
                    if (tvi.IsVisible && MouseUtils.IsMouseOver(tvi))
                        return tvi;
                }
            }
            return null;
        }

        private static void getItems<T>(List<T> result, ItemContainerGenerator container)
        {
            // Adds matching data items parent before children. Each branch is expanded so its
            // child containers exist, and collapsed again if it was collapsed.
            for (int i = 0; i < container.Items.Count; i++) {
                if (container.Items[i] is T) result.Add((T)container.Items[i]);
                if (container.ContainerFromIndex(i) is TreeViewItem tvi) {
                    bool alreadyExpanded = tvi.IsExpanded;
                    tvi.ExpandSubtree();
                    getItems(result, tvi.ItemContainerGenerator);
                    if (!alreadyExpanded) collapseRecursive(tvi);
                }
            }
        }

        private static void collapseRecursive(TreeViewItem item)
        {
            if (item.IsExpanded) item.IsExpanded = false;
            for (int i = 0; i < item.ItemContainerGenerator.Items.Count; i++) {
                if (item.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem c)
                    collapseRecursive(c);
            }
        }

        private static List<int> getPath(TreeViewItem item, ItemContainerGenerator container)
        {
            // Depth-first search for item's index path, e.g. [0,1] for the second child of the
            // first root; the result is empty if the item is not among the realized containers.
            // The loop stops once a match fills result.
            List<int> result = new List<int>();
            for (int i = 0; i < container.Items.Count && !result.Any(); i++) {
                if (container.ContainerFromIndex(i) is TreeViewItem tvi) {
                    List<int> children = getPath(item, tvi.ItemContainerGenerator);
                    if (tvi.Equals(item) || children.Any())
                        result.Add(i);
                    // children is empty unless item lies below tvi, so this only appends after a
                    // matching index.
                    result.AddRange(children);
                }
            }
            return result;
        }

        /// <summary>
        /// Modifier state is read from the keyboard when the handler runs, not taken from the
        /// event.
        /// </summary>
        private static bool CtrlPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        private static bool ShiftPressed => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
    }
}
