/*
 * Declares value lookup by a sequence of names. The overloads return an object, a converted
 * TValue, or an IDefinedValue built around a reference value, and the out forms report success as
 * a bool.
 */
using System;

namespace SmartFrame.Basic.CANSpec
{
    public partial interface IGetValue
    {
        object GetValue(params string[] names);
        /// <summary>
        /// A params array must come last, so the out value goes before the names.
        /// </summary>
        bool GetValue(out object value, params string[] names);

        bool GetValue<TValue>(out TValue value, params string[] names)
            where TValue : IConvertible;

        TValue GetValue<TValue>(params string[] names)
            where TValue : IConvertible;

        IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names)
            where TValue : IConvertible;
    }

    public interface IGetValueEnumarable : IGetValue
    {
        string[] Names { get; }
    }

    public interface IFeatureSetCheck
    {
        bool CheckFeatures(ICANSpecFeatureSet stub, ICANSpecBaseDeviceMapping deviceMapping);
    }
}
