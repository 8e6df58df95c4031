namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted channel.
    /// </summary>
    public interface IInterpretedChannel : IInterpretedSignalsContainer, IInterpretedTargetsContainer
    {
        /// <summary>
        /// Gets a unqiue key of the channel.
        /// </summary>
        /// <remarks>
        /// The key is build of the source and the target for automotive channels and the CAN ID for non-automotive channels.
        /// </remarks>
        int Key { get; }

        /// <summary>
        /// Gets the interpretation type.
        /// </summary>
        InterpretationTypes InterpretationType { get; }

        /// <summary>
        /// Gets the usage type.
        /// </summary>
        UsageType UsageType { get; }

        /// <summary>
        /// Gets the name of the channel.
        /// </summary>
        /// <example>
        /// The name given within the cast config for this channel.
        /// </example>
        string Name { get; }

        /// <summary>
        /// Gets the alias name of the channel.
        /// </summary>
        /// <example>
        /// Initialised with <see cref="Name"/>, may be changed e.g. for making it unique or by the UI.
        /// </example>
        string AliasName { get; }

        /// <summary>
        /// Gets the source ID of the channel.
        /// </summary>
        ushort Source { get; }

        /// <summary>
        /// Gets the target ID of the channel.
        /// </summary>
        ushort Target { get; }

        /// <summary>
        /// Gets the index of the CAN bus on which this channel is received.
        /// </summary>
        int Bus { get; }

        /// <summary>
        /// Gets or sets the is expected flag of this channel.
        /// </summary>
        /// <remarks>
        /// Will be set on reception of the channel and identifies a missed channel during the transaction.
        /// </remarks>
        bool IsExpected { get; set; }

        /// <summary>
        /// Gets or sets the client id of the observer, who shall interpret the reception of this channel.
        /// </summary>
        /// <remarks>
        /// 0 for non used, 
        /// </remarks>
        uint ClientId { get; set; }
    }
}
