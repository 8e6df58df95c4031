namespace SmartFrame.App.IO
{
    /// <summary>
    /// Result codes of the device reads; a frame read without error carries SmartFrame_NoError as
    /// its ReadReturnValue (1, a data frame: the value the interpretation takes).
    /// </summary>
    public enum ErrorCodes
    {
        SmartFrame_NoError = 1,
    }
}
