/*
 * Mutable description of one request, covering headers, URL, request kind and a body held as a
 * JSON string.
 */
namespace SmartFrame.Basic.HttpClient.Interfaces
{
  public interface IRequestPayload
  {
    IRequestHeaders Headers { get; set; }

    string Url { get; set; }

    RequestType RequestType { get; set; }

    string ContentJson { get; set; }
  }
}
