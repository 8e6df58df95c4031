namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted message.
    /// </summary>
    public interface IInterpretedMessage : IInterpretedSignalsContainer
    {
        /// <summary>
        /// Gets the name of the message.
        /// </summary>
        /// <example>
        /// The name given in the cast config of a containing channel or the target name, if channel has multiple targets.
        /// </example>
        string Name { get; }

        /// <summary>
        /// Gets the alias name of the message.
        /// </summary>
        /// <example>
        /// Initialised with <see cref="Name"/>, may be changed for making it unique or by the UI.
        /// </example>
        string AliasName { get; }
    }
}
