/*
 * Runs one request described by an IRequestPayload and returns the HttpResponseMessage as a task.
 * The token lets callers cancel, and implementations must also be disposable.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SmartFrame.Basic.HttpClient.Interfaces
{
  public interface IHttpAsyncClient : IDisposable
  {
    Task<HttpResponseMessage> ExecuteAsync(IRequestPayload requestPayload, CancellationToken cancellationToken);
  }
}
