/*
 * A ListView that lets generic selection and drag-drop code address its items by integer position,
 * with -1 meaning no item, and map between data items and their ListViewItem containers. Index
 * lookups read Items directly. Container lookups return null until the ItemContainerGenerator
 * reports that containers are generated. It also raises PrePreviewMouseLeftButtonDown ahead of the
 * base preview handler for a left press.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace SmartFrame.WPF.Controls
{
    public class IndexableItemListView : ListView, IndexableItemSelector<int>, ItemView<ListViewItem>, PrePreviewLeftButtonOwner
    {

        public int Unselected
        {
            get { return -1; }
        }

        public bool SameIndex(int i1, int i2)
        {
            return i1 == i2;
        }

        public object GetItem(int idx, Type t)
        {
            if (0 > idx || idx >= this.Items.Count) return null;
            return this.Items[idx];
        }

        public int GetIndex(object item)
        {
            if (item == null) return -1;
            for (int i = 0; i < Items.Count; i++)
            {
                // A match needs the stored item's type to equal or derive from the probe's type,
                // and Equals to return true. The first match wins, so a duplicated item reports
                // its lowest index.
                if (item.GetType().IsAssignableFrom(this.Items[i].GetType()) && item.Equals(this.Items[i])) return i;
            }
            return -1;
        }

        public IList<int> SelectedIndices
        {
            get
            {
                List<int> res = new List<int>();
                IList sel = SelectedItems;
                // Walking Items in order yields ascending indices, and an item present twice in
                // Items contributes both positions.
                for (int i = 0; i < Items.Count; i++)
                    if (sel.Contains(this.Items[i])) res.Add(i);
                return res;
            }
            set
            {
                // GetItem drops out-of-range indices and repeated items are kept once, so [0, 0,
                // 99] on a three-item list selects only the first item.
                List<object> res = new List<object>();
                foreach (int idx in value)
                {
                    object o = GetItem(idx, typeof(object));
                    if (o != null && !res.Contains(o)) res.Add(o);
                }
                SetSelectedItems(res);
            }


        }


        public ListViewItem GetViewItemUnderCursor()
        {
            // ContainerFromIndex can still return null for items with no realized container, and
            // IsMouseOver treats null as not hovered.
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return null;
            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem res = ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (MouseUtils.IsMouseOver((UIElement)res)) return res;
                
            }
            return null;
        }

        public ListViewItem GetViewItem(object dataItem)
        {
            if (dataItem == null) return null;
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return null;
            return ItemContainerGenerator.ContainerFromItem(dataItem) as ListViewItem;
        }

        public object GetDataItem(ListViewItem viewItem, Type targetType)
        {
            if (viewItem == null) return null;
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return null;
            object dataItem = ItemContainerGenerator.ItemFromContainer(viewItem);

            if (!targetType.IsInstanceOfType(dataItem)) return null;
            return dataItem;
        }

        public event MouseButtonEventHandler PrePreviewMouseLeftButtonDown;
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Subscriber exceptions are swallowed, and the finally block makes the base handler
            // run in every case.
            try
            { PrePreviewMouseLeftButtonDown?.Invoke(this, e); }
            catch { }
            finally { base.OnPreviewMouseLeftButtonDown(e); }

        }
    }
}
