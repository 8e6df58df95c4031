/*
 * Request and reply that start, stop or query a routine by its two-byte ID; the reply echoes the
 * control type and ID and adds routine info and a status record.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IRoutineControl : IUDSRequest
  {
    RoutineControlTypes RoutineControlType { get; set; }
    RoutineIdentifiers RoutineIdentifier { get; set; }
    /// <summary>
    /// Holds an ID that is not in the RoutineIdentifiers list.
    /// </summary>
    ushort CustomRoutineIdentifier { get; set; }
    byte[] RoutineControlOptionRecord { get; set; }
  }

  public interface IRoutineControlPositiveResponse : IUDSResponse
  {
    RoutineControlTypes RoutineControlType { get; set; }
    RoutineIdentifiers RoutineIdentifier { get; set; }
    ushort CustomRoutineIdentifier { get; set; }
    byte RoutineInfo { get; set; }
    byte[] RoutineStatusRecord { get; set; }
  }
}
