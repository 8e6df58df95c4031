namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can the value of it by it's name
    /// </summary>
    public partial interface ISetValue
    {
        /// <summary>
        /// Sets the values of the children, which are available in the source, too.
        /// </summary>
        /// <param name="source">The source providing the values for the children.</param>
        void SetValue(IGetValueEnumarable source);

        /// <summary>
        /// Sets the value of a direct child and all his children, which has the same name as the given.
        /// </summary>
        /// <param name="name">The name of the child of this object which shall be set to the value.</param>
        /// <param name="value">The value to set the child to.</param>
        void SetValue(string name, object value);
    }
}
