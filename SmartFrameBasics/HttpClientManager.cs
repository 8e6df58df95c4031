/*
 * Sends REST requests through one HttpClient per instance. The static CreateClient overloads fill
 * in UTF-8 and 24 connections and pass on to HttpClientManagerEx. ExecuteAsync turns a payload's
 * RequestType into an HTTP method, copies the payload's headers and JSON body into a request, and
 * sends it. Execute is the blocking form of ExecuteAsync, and TypeOfMethod reverses its method
 * mapping.
 */
using SmartFrame.Basic.HttpClient.Interfaces;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Sends REST requests (IRequestPayload) over System.Net.Http.HttpClient.
    /// </summary>
    public class HttpClientManager : IHttpClient
    {
        public enum ClientType
        {
            RESTRequester
        }

        private readonly System.Net.Http.HttpClient client;

        protected virtual Encoding ENCODING { get { return Encoding.UTF8; } }

        /// <summary>
        /// A supplied handler is used as it is, so maxConnections applies only to the default
        /// HttpClientHandler. The HttpClient disposes whichever handler it gets when it is
        /// disposed.
        /// </summary>
        protected HttpClientManager(int maxConnections, HttpMessageHandler messageHandler)
        {
            client = new System.Net.Http.HttpClient(messageHandler ?? new HttpClientHandler() { MaxConnectionsPerServer = maxConnections });
        }

        public static IHttpClient CreateClient(int maxConnections)
        {
            return CreateClient(Encoding.UTF8, maxConnections);
        }

        public static IHttpClient CreateClient(ClientType type, HttpMessageHandler messageHandler)
        {
            return CreateClient(Encoding.UTF8, 24, messageHandler);
        }

        public static IHttpClient CreateClient(Encoding encoding, int maxConnections = 24, HttpMessageHandler messageHandler = null)
        {
            return HttpClientManagerEx.CreateClient(encoding, maxConnections, messageHandler);
        }

        public static RequestType TypeOfMethod(HttpMethod method)
        {
            if (method == HttpMethod.Get) return RequestType.GET_ASYNC;
            if (method == HttpMethod.Put) return RequestType.PUT_ASYNC;
            if (method == HttpMethod.Post) return RequestType.POST_ASYNC;
            if (method == HttpMethod.Delete) return RequestType.DELETE_ASYNC;
            return RequestType.NOT_SUPPORTED;
        }

        /// <summary>
        /// Any 2xx code counts: 204 gives true, while 304 and 404 give false.
        /// </summary>
        public static bool IsOK(HttpStatusCode code)
        {
            return (int)code >= 200 && (int)code < 300;
        }

        /// <summary>
        /// HttpClient refuses a new Timeout once it has sent its first request, so set this before
        /// any Execute call.
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        public HttpResponseMessage Execute(IRequestPayload requestPayload)
        {
            // Blocks the calling thread on the task, so failures surface wrapped in an
            // AggregateException.
            return ExecuteAsync(requestPayload, CancellationToken.None).Result;
        }

        public Task<HttpResponseMessage> ExecuteAsync(IRequestPayload requestPayload, CancellationToken cancellationToken)
        {
            HttpMethod method;
            switch (requestPayload.RequestType)
            {
                case RequestType.GET_ASYNC: method = HttpMethod.Get; break;
                case RequestType.PUT_ASYNC: method = HttpMethod.Put; break;
                case RequestType.POST_ASYNC: method = HttpMethod.Post; break;
                case RequestType.DELETE_ASYNC: method = HttpMethod.Delete; break;
                // Thrown at once, before any task exists, for RequestType.NOT_SUPPORTED or any
                // other unmapped value.
                default: throw new NotSupportedException(requestPayload.RequestType.ToString());
            }
            var request = new HttpRequestMessage(method, requestPayload.Url);
            IRequestHeaders headers = requestPayload.Headers;
            if (headers != null)
            {
                // Headers are added without validation. A name that belongs on content, such as
                // Content-Type, is not accepted here and is dropped silently, because the returned
                // false is ignored.
                if (!string.IsNullOrEmpty(headers.UserAgent))
                    request.Headers.TryAddWithoutValidation("User-Agent", headers.UserAgent);
                if (!string.IsNullOrEmpty(headers.Authorization))
                    request.Headers.TryAddWithoutValidation("Authorization", headers.Authorization);
                if (headers.CustomHeaders != null)
                    foreach (var header in headers.CustomHeaders)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // Null or empty JSON sends no body at all.
            if (!string.IsNullOrEmpty(requestPayload.ContentJson))
                request.Content = new StringContent(requestPayload.ContentJson, ENCODING, "application/json");
            return client.SendAsync(request, cancellationToken);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
