/*
 * The four request kinds take implicit values 0 to 3, and NOT_SUPPORTED is set apart at 127.
 */
namespace SmartFrame.Basic.HttpClient.Interfaces
{
  public enum RequestType
  {
    GET_ASYNC,
    PUT_ASYNC,
    POST_ASYNC,
    DELETE_ASYNC,
    NOT_SUPPORTED = 127, // 0x0000007F
  }
}
