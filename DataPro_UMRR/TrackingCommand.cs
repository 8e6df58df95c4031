namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// A tracking parameter for the processing library: parameter number, action and value (Int32
    /// or Single), sent to DataPro_UMRR through IReceiveCommand.
    /// </summary>
    public class TrackingCommand
    {
        public int Number { get; set; }
        public int Action { get; set; }
        public object Value { get; set; }
    }
}
