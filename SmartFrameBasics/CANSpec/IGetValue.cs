/*
 * Declares the empty partial interfaces IGetValue and ISetValue, which DeviceStatusBase
 * implements, and a typed name lookup with three forms: a plain read, an out-flag read, and a read
 * wrapped in IDefinedValue with a fallback value.
 */
using System;

namespace SmartFrame.Basic.CANSpec
{
    public partial interface IGetValue
    {
    }

    public partial interface ISetValue
    {
    }

    /// <summary>
    /// Mainly to fulfill several instances
    /// </summary>
    public interface IGetValue<TValue> where TValue : IConvertible
    {
        TValue GetValue(params string[] names);
        bool GetValue(out TValue value, params string[] names);
        IDefinedValue<TValue> GetValue(TValue refValue, params string[] names);
    }
}
