namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Interface for objects which can get the 
    /// </summary>
    public interface ISignalInterpretationExt : ISignalInterpretation
    {
        /// <summary>
        /// Gets the number of bits of this signal.
        /// </summary>
        int NoOfBits
        { get; }
    }
}
