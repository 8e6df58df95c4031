namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Grid control whose columns are the StatMsgGridColumns values.
    /// </summary>
    public class StatMessageViewerControlProxy : TMStatViewGridControl<StatMsgGridColumns>
    {
        public StatMessageViewerControlProxy()
        {
        }
    }
}
