using System.Collections.Generic;
using SmartFrame.Basic.HttpClient.Interfaces;

namespace SmartFrame.Basic.HttpClient.Implementation
{
    /// <summary>
    /// class contains the header section of the HTTP request.
    /// </summary>
    public class RequestHeaders : IRequestHeaders
    {
        #region Properties

        /// <summary>
        /// Rerequest UserAgent. Default Custom
        /// </summary>
        public string UserAgent { get; set; } = "Custom";

        /// <summary>
        /// For an explanation of the Authorization property, see this MSDN article: 
        /// https://msdn.microsoft.com/en-us/library/system.net.httplistenerrequest.headers%28v=vs.110%29.aspx
        /// </summary>
        
        public string Authorization { get; set; } = string.Empty;



        /// <summary>
        /// Special Headers
        /// </summary>
        public List<KeyValuePair<string, string>> CustomHeaders { get; set; }

        #endregion
    }
}
