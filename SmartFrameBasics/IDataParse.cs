/*
 * A contract for parsing a byte buffer, from a start offset that defaults to 0, into an object of
 * ResultType.
 */
using System;

namespace SmartFrame.Basic
{
    public interface IDataParse
    {
        Type ResultType { get; }
        String TryParse(byte[] data, out object result, Int32 startByte = 0);
        object Parse(byte[] data, Int32 startByte = 0);
    }
}
