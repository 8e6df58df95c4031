namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Meaning of CANData.ReadReturnValue. On a received frame it tells what arrived (1 a data
    /// frame, 15 an error frame); on a frame to send it names the way (0 to the bumper, 1 by CAN).
    /// </summary>
    public enum ReadReturnValues
    {
        NoResult = 0,
        NewData = 1,
        RTR = 2,
        Overrun = 8,
        CAN_Error = 15,
    }
}
