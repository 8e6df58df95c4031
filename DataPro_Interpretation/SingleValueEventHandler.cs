namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   Event handler that allows to convey one arbitrary value.
    /// </summary>
    public delegate void SingleValueEventHandler(object sender, SingleValueEventArgs e);
}
