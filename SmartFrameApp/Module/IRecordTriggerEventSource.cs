namespace SmartFrame.App.Module
{
    /// <summary>
    /// Module whose data can trigger a recording (e.g. an event that starts "record on event").
    /// </summary>
    public interface IRecordTriggerEventSource
    {
    }
}
