/*
 * Adds a blocking Execute and a settable TimeOut to the asynchronous contract, so implementers
 * provide both call styles.
 */
using System;
using System.Net.Http;

namespace SmartFrame.Basic.HttpClient.Interfaces
{
  public interface IHttpClient : IHttpAsyncClient, IDisposable
  {
    HttpResponseMessage Execute(IRequestPayload requestPayload);

    TimeSpan TimeOut { get; set; }
  }
}
