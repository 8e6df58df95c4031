using System;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// One start time of a timetable recording: Hour is written with "am" or "pm", e.g. "7pm".
    /// </summary>
    [Serializable]
    public class TimeTableRecordTime
    {
        public string Hour { get; set; } = "12am";

        public int Minute { get; set; }

        public int LengthInMinute { get; set; } = 60;
    }
}
