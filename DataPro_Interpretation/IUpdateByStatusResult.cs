namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   Interface for objects that can be updated from a status result.
    /// </summary>
    public interface IUpdateByStatusResult
    {
        /// <summary>
        ///   Updates this instance from the specified result.
        /// </summary>
        /// <param name="result"> The status result. </param>
        /// <param name="mask"> The mask. </param>
        /// <returns> The resulting message. </returns>
        string Update(IStatusResult result, ulong mask);
    }
}
