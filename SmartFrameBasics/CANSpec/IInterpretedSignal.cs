namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted signal.
    /// </summary>
    public interface IInterpretedSignal : IGetValue
    {
        /// <summary>
        /// Gets the name of the signal.
        /// </summary>
        /// <example>
        /// The name given in the cast config, when signal data unit is undefined or data type is string.
        /// </example>
        string Name { get; }

        /// <summary>
        /// Gets the alias name of the signal.
        /// </summary>
        /// <example>
        /// Initialised with <see cref="Name"/>, may be changed by the UI.
        /// </example>
        string AliasName { get; }

        /// <summary>
        /// Gets the value of the signal.
        /// </summary>
        /// <example>
        /// The interpreted value received in the CAN frame.
        /// This value may be modified by it's data type and data correction.
        /// </example>
        object Value { get; }

        /// <summary>
        /// Gets the data unit of the signal.
        /// </summary>
        /// <example>
        /// When it is not undefined the name is taken from the 
        /// </example>
        DataUnit DataUnit { get; }
    }
}
