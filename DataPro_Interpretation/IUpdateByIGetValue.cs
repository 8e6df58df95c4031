namespace SmartFrame.Modules.DataPro.Interpretation
{
    using SmartFrame.Basic.CANSpec;

    /// <summary>
    ///   Interface for objects that can be updated from a value source.
    /// </summary>
    public interface IUpdateByIGetValue
    {
        /// <summary>
        ///   Updates this instance from the specified source.
        /// </summary>
        /// <param name="source"> The value source. </param>
        /// <param name="mask"> The mask. </param>
        /// <returns> The resulting message. </returns>
        string Update(IGetValue source, ulong mask);
    }
}
