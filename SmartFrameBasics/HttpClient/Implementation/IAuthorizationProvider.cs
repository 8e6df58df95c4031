/*
 * Supplies one read-only string, Text, and leaves how it is produced to each implementation.
 */
namespace SmartFrame.Basic.HttpClient.Implementation
{
  public interface IAuthorizationProvider
  {
    string Text { get; }
  }
}
