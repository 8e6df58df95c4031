/*
 * Holds a key, a string value and an operator, and tests a defined value by converting the stored
 * string to that value's type and comparing the two with the operator's function.
 */
using System;
using System.Globalization;

namespace SmartFrame.Basic.CANSpec
{
    public class NORVOLINFileFeatureSetItem : ICANSpecFeatureSetItem
    {

        public string Key { get; set; }

        public string Value { get; set; }
        public OperatorType Operator { get; set; }

        private bool GetParsedValue<Tresult>(out Tresult result)
            where Tresult : IConvertible
        {
            result = default;
            if(!string.IsNullOrEmpty(Value))
            {
                // Parsing uses the invariant culture, so "1.5" reads the same on every machine; a
                // string that cannot convert throws instead of returning false.
                result = (Tresult)Convert.ChangeType(Value, typeof(Tresult), CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        private bool Matches<TValue>(TValue valueToCheck)
            where TValue : IConvertible, IComparable
        {
            var func = CompareUtils.GetCompareOperation(Operator);
            if (this.GetParsedValue(out TValue comparisonValue))
                return func(valueToCheck, comparisonValue);
            return false;
        }
        public bool Matches<TValue>(IDefinedValue<TValue> valueToCheck)
            where TValue : IConvertible, IComparable
        {
            // Undefined values never match, whatever the operator is.
            if (!valueToCheck.IsDefined)
                return false;
            return Matches(valueToCheck.Value);
        }

    }
}
