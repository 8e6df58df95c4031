/*
 * Holds one HTTP request as settable parts; Url and ContentJson start empty instead of null, while
 * RequestType keeps its enum default until set.
 */
using SmartFrame.Basic.HttpClient.Interfaces;

namespace SmartFrame.Basic.HttpClient.Implementation
{
    public class RequestPayload : IRequestPayload
    {
        #region IRequestPayload interface

        /// <summary>
        /// Null unless the caller assigns headers.
        /// </summary>
        public IRequestHeaders Headers { get; set; }

        public RequestType RequestType { get; set; }
        public string Url { get; set; } = string.Empty;
        public string ContentJson { get; set; } = string.Empty;

        #endregion
    }
}
