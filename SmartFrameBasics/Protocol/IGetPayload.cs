/*
 * Covariant in TPayload, so a source of a more derived payload fits where a base-typed one is
 * asked for.
 */
namespace SmartFrame.Basic.Protocol
{
  public interface IGetPayload<out TPayload>
  {
    TPayload GetPayload();
  }
}
