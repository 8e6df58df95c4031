using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted signal container.
    /// </summary>
    /// <remarks>
    /// Can be implemeted by an <see cref="IInterpretedChannel"/> and an <see cref="IInterpretedMessage"/>.
    /// The contains all interpreted signals defined for this. E.g. an <see cref="IInterpretedChannel"/> which has targets
    /// contains all signals of that targets. The <see cref="IInterpretedSignal.Value"/> of the sub container is related to the
    /// main container. Also, the name of the signal contains the name of the sub container.
    /// </remarks>
    public interface IInterpretedSignalsContainer : IGetValue
    {
        /// <summary>
        /// Gets or sets the signals of this container.
        /// </summary>
        IEnumerable<IInterpretedSignal> Signals { get; }

        /// <summary>
        /// Gets a signal of this container by its name.
        /// </summary>
        /// <param name="names">The names of the signals.</param>
        /// <returns>The signal for the name or null if not found.</returns>
        IInterpretedSignal GetSignal(params string[] names);
    }
}
