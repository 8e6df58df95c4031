/*
 * Request and reply that take control of the inputs or outputs behind a data identifier; the reply
 * echoes the identifier, the parameter and the resulting state.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IIOControlByIdentifier : IUDSRequest
  {
    DataIdentifier DataIdentifier { get; set; }
    ushort CustomDataIdentifier { get; set; }
    IOControlParameter IOControlParameter { get; set; }
    byte[] ControlState { get; set; }
    /// <summary>
    /// In UDS, the mask selects which signals of the identifier the control applies to.
    /// </summary>
    byte[] ControlEnableMaskRecord { get; set; }
  }

  public interface IIOControlByIdentifierPositiveResponse : IUDSResponse
  {
    DataIdentifier DataIdentifier { get; set; }
    ushort CustomDataIdentifier { get; set; }
    IOControlParameter IOControlParameter { get; set; }
    byte[] ControlState { get; set; }
  }

}
