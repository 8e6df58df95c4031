/*
 * An event delegate for undo and redo notifications, carrying UndoRedoEventArgs.
 */
namespace SmartFrame.Basic
{
    public delegate void UndoRedoEventHandler(object sender, UndoRedoEventArgs args);
}
