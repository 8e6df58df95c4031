using SmartFrame.Basic.HttpClient.Interfaces;
using System.Net.Http;
using System.Text;

namespace SmartFrame.Basic
{
    /// <seealso cref="SmartFrame.Basic.HttpClientManager" />
    public sealed class HttpClientManagerEx : HttpClientManager
    {
        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <param name="maxConnections">The maximum connections.</param>
        /// <param name="messageHandler">The message handler.</param>
        /// <returns>The created client, or null if creation failed.</returns>
        public new static IHttpClient CreateClient(Encoding encoding, int maxConnections = 24, HttpMessageHandler messageHandler = null)
        {
            // Returns null rather than throwing when construction fails, so callers must check the
            // result.
            HttpClientManagerEx httpClient = null;
            try
            {
                httpClient = new HttpClientManagerEx(maxConnections, messageHandler);
                httpClient.encoding = encoding;
            }
            catch
            {
                httpClient?.Dispose();
                httpClient = null;
            }
            return httpClient;
        }


        /// <summary>
        /// Field initializers run before the base constructor, so anything the base reads through
        /// ENCODING during construction sees UTF-8, not the requested encoding.
        /// </summary>
        Encoding encoding = Encoding.UTF8;
        protected override Encoding ENCODING { get { return encoding; } }




        /// <summary>
        /// Private, so instances come only from CreateClient.
        /// </summary>
        HttpClientManagerEx(int maxConnections, HttpMessageHandler messageHandler) : base(maxConnections, messageHandler) { }
    }
}
