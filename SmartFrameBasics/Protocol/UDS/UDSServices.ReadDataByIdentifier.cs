/*
 * Request and reply for reading several identifiers at once; the reply pairs each identifier,
 * standard or custom, with its data bytes in separate lists.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
  public interface IReadDataByIdentifier : IUDSRequest
  {
    List<DataIdentifier> DataIdentifier { get; set; }
    List<ushort> CustomDataIdentifier { get; set; }
  }

  public interface IReadDataByIdentifierPositiveResponse : IUDSResponse
  {
    List<Tuple<DataIdentifier, byte[]>> Data { get; set; }
    List<Tuple<ushort, byte[]>> CustomData { get; set; }
  }
}
