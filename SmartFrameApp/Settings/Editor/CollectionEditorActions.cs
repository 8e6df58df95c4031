namespace SmartFrame.App.Settings.Editor
{
    /// <summary>
    /// What a collection editor dialog reports through its CollectionEditorAction event.
    /// </summary>
    public enum CollectionEditorActions
    {
        SelectionChanged,
        Closed,
        CancelChanges,
    }
}
