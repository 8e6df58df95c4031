namespace SmartFrame.App.Module.View
{
    /// <summary>
    /// A track that raised the alarm of an alarm zone; AlarmZoneSettings.AlarmTrackList holds
    /// them.
    /// </summary>
    public class cTrackList
    {
    }
}
