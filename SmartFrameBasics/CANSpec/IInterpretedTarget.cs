namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted target.
    /// </summary>
    public interface IInterpretedTarget : IInterpretedMessage
    {
        /// <summary>
        /// Gets the number of this object.
        /// </summary>
        /// <returns>Null, when such a number is not defined.</returns>
        uint? GetObjectNumber();
    }
}
