/*
 * Converts an object to a byte list, either with a CRC or without one.
 */
using System.Collections.Generic;

namespace SmartFrame.App.Module.IO
{
    public interface IConvertToByteList
    {
        List<byte> convertToByteListWithCRC();
        List<byte> convertToByteListWithoutCRC();
    }
}
