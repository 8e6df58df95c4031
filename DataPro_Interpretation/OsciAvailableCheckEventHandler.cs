namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   Event handler to check if the timing measurement functionality is available.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="osciIsAvailable"> if set to <c>true</c> [osci is available]. </param>
    public delegate void OsciAvailableCheckEventHandler(object sender, ref bool osciIsAvailable);
}
