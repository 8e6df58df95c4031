/*
 * Declares feature items, each a key, value and operator that tests a defined value, and
 * ID-numbered sets of items that are checked against sensor or TMIB mappings.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    public interface ICANSpecFeatureSetItem
    {
        string Key { get; }
        string Value { get; }
        OperatorType Operator { get; }

        bool Matches<TValue>(IDefinedValue<TValue> valueToCheck)
            where TValue : IConvertible, IComparable;
    }

    public interface ICANSpecFeatureSet
    {
        short ID { get; }
        OperatorType Operator { get; }
        /// <summary>
        /// The set is keyed by string, so it holds at most one item per key.
        /// </summary>
        Dictionary<string, ICANSpecFeatureSetItem> Features { get; }

        bool CheckFeatures(ICANSpecSensorMapping sensorMapping);
        bool CheckFeatures(ICANSpecTMIBMapping tmibMapping);
    }
}
