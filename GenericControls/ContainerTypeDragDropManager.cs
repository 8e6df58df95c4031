/*
 * A left button press records a start point only when it lands on a data item and not on a
 * scrollbar. A mouse move beyond the system drag distance starts DoDragDrop with the selected
 * items as an ItemType[]. DoDragDrop blocks until the drop ends, so while it runs isDragging and
 * dragIndex are set, and a drop on the same container can report where the items came from. During
 * drag enter and drag over, an optional adorner follows the cursor. When the drag ends, the
 * finally block resets the drag state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Drag and drop of the selected items of an indexable container (list or tree view), within
    /// the container or between containers. Events are raised with the manager as sender; a drop
    /// is handed to ProcessDrop with the index the items came from (Unselected when they came
    /// from elsewhere) and the index of the item under the cursor.
    /// </summary>
    public class ContainerTypeDragDropManager<ItemType, ViewType, ContainerType, IndexType>
        where ItemType : class
        where ViewType : UIElement
        where ContainerType : UIElement, IndexableItemSelector<IndexType>, ItemView<ViewType>
    {
        private readonly ContainerType container;
        /// <summary>
        /// Null means no drag may start; it is set only by a press over a data item.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Holds container.Unselected except while this manager's DoDragDrop runs.
        /// </summary>
        private IndexType dragIndex;
        /// <summary>
        /// True while DoDragDrop runs; it blocks a second drag from mouse moves and tells
        /// Container_Drop that the items came from this container.
        /// </summary>
        private bool isDragging;
        private DragAdorner adorner;

        public bool ShowDragAdorner { get; set; }

        public event EventHandler<ProcessDropEventArgs<ItemType, ViewType, ContainerType, IndexType>> ProcessDrop;
        public event DragEventHandler DragEnter;
        public event DragEventHandler DragOver;
        public event DragEventHandler Drop;

        public ContainerTypeDragDropManager(ContainerType container)
        {
            this.container = container;
            dragIndex = container.Unselected;
            container.AllowDrop = true;
            if (container is PrePreviewLeftButtonOwner owner)
                owner.PrePreviewMouseLeftButtonDown += Container_PreviewMouseLeftButtonDown;
            else
                container.PreviewMouseLeftButtonDown += Container_PreviewMouseLeftButtonDown;
            container.PreviewMouseMove += Container_PreviewMouseMove;
            container.DragEnter += Container_DragEnter;
            container.DragOver += Container_DragOver;
            container.DragLeave += Container_DragLeave;
            container.Drop += Container_Drop;
        }

        private void Container_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewType view = container.GetViewItemUnderCursor();
            object item = view == null ? null : container.GetDataItem(view, typeof(ItemType));
            // A press on empty space or a scrollbar clears the start point, so dragging a
            // scrollbar thumb never starts a drag.
            dragStart = item == null || MouseUtils.IsMouseOverScrollbar(container) ? (Point?)null : e.GetPosition(container);
        }

        private void Container_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging || dragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(container) - dragStart.Value;
            // A drag starts only when either axis reaches its minimum; with minimums of 4, a move
            // of (3, 2) waits and a move of (5, 0) starts.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Selected entries that are not ItemType are left out; if none remain, no drag starts,
            // and dragStart is kept so a later move can try again.
            ItemType[] items = container.SelectedIndices
                .Select(idx => container.GetItem(idx, typeof(ItemType)) as ItemType)
                .Where(item => item != null).ToArray();
            if (items.Length == 0)
                return;

            // Only the single SelectedIndex is recorded as the origin, even when several items are
            // dragged.
            dragIndex = container.SelectedIndex;
            isDragging = true;
            try
            {
                DragDrop.DoDragDrop(container, new DataObject(typeof(ItemType[]), items), DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link);
            }
            finally
            {
                // Runs even if a drop handler throws, so the adorner and drag state never outlive
                // the drag.
                RemoveAdorner();
                isDragging = false;
                dragStart = null;
                dragIndex = container.Unselected;
            }
        }

        private void Container_DragEnter(object sender, DragEventArgs e)
        {
            DragEnter?.Invoke(this, e);
            UpdateAdorner(e);
        }

        private void Container_DragOver(object sender, DragEventArgs e)
        {
            DragOver?.Invoke(this, e);
            UpdateAdorner(e);
        }

        private void Container_DragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private void Container_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            Drop?.Invoke(this, e);
            // A Drop handler that sets Handled takes over the drop, and ProcessDrop is not raised.
            if (e.Handled)
                return;

            ItemType[] items = e.Data.GetData(typeof(ItemType[])) as ItemType[];
            // Data of any other type is ignored.
            if (items == null)
                return;
            ViewType view = container.GetViewItemUnderCursor();
            // A drop on empty space gives Unselected as the new index.
            IndexType newIndex = view == null ? container.Unselected : container.GetIndex(container.GetDataItem(view, typeof(object)));
            // Drops coming from another container find isDragging false here, so their old index
            // is Unselected.
            IndexType oldIndex = isDragging ? dragIndex : container.Unselected;

            var args = new ProcessDropEventArgs<ItemType, ViewType, ContainerType, IndexType>(container, items, oldIndex, newIndex, e.AllowedEffects);
            ProcessDrop?.Invoke(this, args);
            // The effect chosen by the ProcessDrop handler goes back to the drag source.
            e.Effects = args.Effects;
            e.Handled = true;
        }

        private void UpdateAdorner(DragEventArgs e)
        {
            // A handler that sets Effects to None also hides the adorner.
            if (!ShowDragAdorner || e.Effects == DragDropEffects.None)
            {
                RemoveAdorner();
                return;
            }
            if (adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(container);
                // Without an adorner layer nothing is shown; the next drag event tries again.
                if (layer == null)
                    return;
                // A 120 by 20 translucent blue box.
                adorner = new DragAdorner(container, new Size(120, 20), new SolidColorBrush(Color.FromArgb(0x40, 0x1E, 0x90, 0xFF)));
                layer.Add(adorner);
            }
            Point at = e.GetPosition(container);
            // Placed at the cursor, in container coordinates.
            adorner.SetOffsets(at.X, at.Y);
        }

        private void RemoveAdorner()
        {
            if (adorner == null)
                return;
            (adorner.Parent as AdornerLayer)?.Remove(adorner);
            adorner = null;
        }
    }
}
