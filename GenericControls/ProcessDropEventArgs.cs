/*
 * Event data for a drop on an indexable container. It carries the container, the dragged items,
 * their old index, the target index and the allowed drop effects. Handlers report the effect they
 * applied through Effects, which starts as None.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public class ProcessDropEventArgs<ItemType, ViewType, ContainerType, IndexType>:EventArgs 
        where ItemType:class
        where ViewType : UIElement
        where ContainerType : IndexableItemSelector<IndexType>, ItemView<ViewType>
    {
        ContainerType source;
        ItemType[] dataItems;
        IndexType oldIndex;
        IndexType newIndex;

        DragDropEffects allowedEffects;
        DragDropEffects effects = DragDropEffects.None;

        /// <summary>
        /// Only code in this assembly can create these arguments. The items array is stored by
        /// reference, not copied.
        /// </summary>
        internal ProcessDropEventArgs(ContainerType source, ItemType[] dataItems, IndexType oldIndex, IndexType newIndex, DragDropEffects allowedEffects)
        {
            this.source = source;
            this.dataItems = dataItems;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
            this.allowedEffects = allowedEffects;
        }
        public ContainerType Source { get { return source; } }
        public ItemType[] DataItems { get { return dataItems; } }
        public IndexType OldIndex { get { return oldIndex; } }
        public IndexType NewIndex { get { return newIndex; } }
        public DragDropEffects AllowedEffects { get { return allowedEffects; } }
        public DragDropEffects Effects { get { return effects; } set { effects = value; } }
    }

}
