/*
 * Combines the IGetValue and ISetValue contracts with a sequence of BatchInstruction items and a
 * lookup from a parameter name to its number.
 */
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
  public interface IDeviceStatus : IGetValue, ISetValue
  {
    IEnumerable<BatchInstruction> GetBatchParameter();

    int GetParameterNumber(string name);
  }
}
