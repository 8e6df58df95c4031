using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can represent an interpreted target container.
    /// </summary>
    /// <remarks>
    /// Can be implemeted by an <see cref="IInterpretedChannel"/> when it is a multitarget channel.
    /// </remarks>
    public interface IInterpretedTargetsContainer
    {
        /// <summary>
        /// Gets the targets.
        /// </summary>
        IEnumerable<IInterpretedTarget> Targets { get; }
    }
}
