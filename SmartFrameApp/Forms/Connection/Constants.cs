namespace SmartFrame.App.Forms.Connection
{
    public static class Constants
    {
        /// <summary>
        /// XML namespace of the data contracts the program's services exchange.
        /// </summary>
        public const string XMLNamespace = "http://schemas.branetor.de/SmartFrameServices/Types";
    }
}
