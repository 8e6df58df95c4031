namespace SmartFrame.Modules.DataPro.Interpretation
{
    using SmartFrame.Basic.CANSpec;

    /// <summary>
    ///   Interface for result data slots and result values.
    /// </summary>
    public interface IStatusResult : IStatus, IGetValue
    {
        /// <summary>
        ///   Gets a value indicating whether this <see cref="IStatusResult" /> is succeeded.
        /// </summary>
        /// <value> <c>true</c> if success; otherwise, <c>false</c> . </value>
        bool Success { get; }

        /// <summary>
        ///   Gets the message.
        /// </summary>
        /// <value> The message. </value>
        string Message { get; }

        /// <summary>
        ///   Determines whether this instance with the specified request.
        /// </summary>
        /// <param name="request"> The request. </param>
        /// <returns>
        ///   <c>true</c> if [is] [the specified request]; otherwise, <c>false</c> .
        /// </returns>
        bool Matches(IStatus request);
    }
}
