/*
 * TSource is contravariant, so an ISetData<object> can stand in for an ISetData<string>.
 */
namespace SmartFrame.Basic.Protocol
{
  public interface ISetData<in TSource>
  {
    void SetData(TSource source);
  }
}
