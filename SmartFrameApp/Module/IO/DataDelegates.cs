namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Raised by a data source when new data is available.
    /// </summary>
    public delegate void NewDataEventHandler(object sender, DataEventArgs e);

    /// <summary>
    /// Raised by a pin when it was joined to or parted from another pin.
    /// </summary>
    public delegate void PinConnectionEventHandler(object sender, DataEventArgs e);

    /// <summary>
    /// Hands data to the hardware; false means it could not be sent.
    /// </summary>
    public delegate bool SendDataDelegate<T>(T data);

    /// <summary>
    /// Hands received data to the framework.
    /// </summary>
    public delegate void ReceiveDataDelegate<T>(T data);
}
