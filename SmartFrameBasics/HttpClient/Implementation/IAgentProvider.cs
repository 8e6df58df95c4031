/*
 * Only a getter is declared for Text, so callers using this interface can read the string but not
 * replace it.
 */
namespace SmartFrame.Basic.HttpClient.Implementation
{
  public interface IAgentProvider
  {
    string Text { get; }
  }
}
