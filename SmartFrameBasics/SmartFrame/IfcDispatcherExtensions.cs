namespace SmartFrame
{
    public static class IfcDispatcherExtensions
    {
        /// <summary>
        /// The requested interface of the device, or null when it is not available.
        /// </summary>
        public static T GetInterface<T>(this IfcDispatcher dispatcher) where T : class, IBusDevice
        {
            T ifc;
            return dispatcher.GetInterface<T>(out ifc) ? ifc : null;
        }
    }
}
