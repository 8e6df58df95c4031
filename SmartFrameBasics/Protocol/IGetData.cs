/*
 * TResult is covariant, so an IGetData<string> can be used where an IGetData<object> is expected.
 */
namespace SmartFrame.Basic.Protocol
{
  public interface IGetData<out TResult>
  {
    TResult GetData();
  }
}
