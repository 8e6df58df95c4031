/*
 * Header values for a request: user agent, authorization and a List of extra name-value pairs that
 * keeps their order and allows repeated names.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.HttpClient.Interfaces
{
  public interface IRequestHeaders
  {
    string UserAgent { get; set; }

    string Authorization { get; set; }

    List<KeyValuePair<string, string>> CustomHeaders { get; set; }
  }
}
