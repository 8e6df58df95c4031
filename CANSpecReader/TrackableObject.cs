/*
 * Keeps reflection-based undo and redo history for property changes. Each stack entry holds the
 * object, the name of its property and the value to write back. Undo pops an entry, saves the
 * property's current value on the redo stack and then writes the stored value; Redo does the same
 * in the other direction. Both stacks report changes to HandleCollectionChanged, which keeps
 * UndoStackAny and RedoStackAny in step with whether each stack has entries. trackStack is false
 * only while a stored value is being written back.
 */
using SmartFrame.Basic;
using System;
using System.Linq;
using System.Reflection;

namespace CANSpecReader
{
    public class TrackableObject : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Backing store; the public property below raises PropertyChanged only when the value
        /// actually changes, so repeated pushes onto a non-empty stack send no notification.
        /// </summary>
        private bool _UndoStackAny {get;set;}
        public bool UndoStackAny 
        { 
            get => _UndoStackAny;
            set
            {
                if(_UndoStackAny != value)
                {
                    _UndoStackAny = value;

                    NotifyPropertyChanged("UndoStackAny");
                }
            }
        }
        private bool _RedoStackAny { get; set; }
        public bool RedoStackAny
        {
            get => _RedoStackAny;
            set
            {
                if (_RedoStackAny != value)
                {
                    _RedoStackAny = value;

                    NotifyPropertyChanged("RedoStackAny");
                }
            }
        }
        public bool trackStack = true;
        /// <summary>
        /// Item1 is the object that changed, Item2 the name of the public property looked up by
        /// reflection, and Item3 the value that Undo or Redo writes back.
        /// </summary>
        public ObservableStack<Tuple<object,string,object>> undoStack = new ObservableStack<Tuple<object, string, object>>();
        public ObservableStack<Tuple<object, string, object>> redoStack = new ObservableStack<Tuple<object, string, object>>();
        public TrackableObject()
        {
            // Both stacks share one handler, so every Push, Pop and Clear made through
            // ObservableStack refreshes the matching flag.
            undoStack.CollectionChanged += HandleCollectionChanged;
            redoStack.CollectionChanged += HandleCollectionChanged;
        }

        private void HandleCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ObservableStack<Tuple<object,string,object>> collection = sender as ObservableStack<Tuple<object, string, object>>;
            if (collection == null)
                return;

            // The sender is compared by reference to pick which flag to refresh.
            if (collection == undoStack)
                UndoStackAny = collection.Any();
            else if (collection == redoStack)
                RedoStackAny = collection.Any();
        }

        public void Undo()
        {
            // An empty stack makes Undo a no-op.
            if (undoStack.Count == 0)
                return;

            Tuple<object, string, object> change = undoStack.Pop();

            trackStack = false;

            // The current value is read before it is overwritten. Example: the property holds 5
            // and the entry holds 3; afterwards the property is 3 and the redo stack holds an
            // entry with 5.
            redoStack.Push(new Tuple<object, string, object>(change.Item1, change.Item2, change.Item1.GetType().GetProperty(change.Item2).GetValue(change.Item1)));

            // Item2 must name a public instance property of Item1's runtime type, or GetProperty
            // returns null and this line throws.
            change.Item1.GetType().GetProperty(change.Item2).SetValue(change.Item1,change.Item3);

            trackStack = true;
        }
        public void Redo()
        {
            if (redoStack.Count == 0)
                return;

            Tuple<object, string, object> change = redoStack.Pop();

            trackStack = false;

            // This mirrors Undo: the current value goes onto the undo stack, so alternating Undo
            // and Redo toggles between the two values.
            undoStack.Push(new Tuple<object, string, object>(change.Item1, change.Item2, change.Item1.GetType().GetProperty(change.Item2).GetValue(change.Item1)));

            change.Item1.GetType().GetProperty(change.Item2).SetValue(change.Item1, change.Item3);

            trackStack = true;
        }
        public void ClearStacks()
        {
            // Each Clear raises Reset, so both UndoStackAny and RedoStackAny end up false.
            undoStack.Clear();
            redoStack.Clear();
        }
    }
}
