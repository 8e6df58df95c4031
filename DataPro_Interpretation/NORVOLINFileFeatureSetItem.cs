/*
 * One condition that compares a mapping's value with the configured Value text under the item's
 * Operator.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFileFeatureSetItem : ICANSpecFeatureSetItem
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public OperatorType Operator { get; set; }

        private bool GetParsedValue<Tresult>(out Tresult result) where Tresult : IConvertible
        {
            result = default;
            if (!string.IsNullOrEmpty(Value))
            {
                // Parses the text into the checked type, e.g. "3" into int 3; text that can't be
                // converted throws rather than returning false.
                result = (Tresult)Convert.ChangeType(this.Value, typeof(Tresult));
                return true;
            }

            return false;
        }

        private bool Matches<TValue>(TValue valueToCheck) where TValue : IConvertible, IComparable
        {
            var op = Operator.GetCompareOperation();
            TValue parsedValue;

            // The checked value goes first and the configured value second; a null or empty Value
            // fails the match.
            return GetParsedValue<TValue>(out parsedValue) && op(valueToCheck, parsedValue);
        }

        public bool Matches<TValue>(DefinedValue<TValue> valueToCheck) where TValue : IConvertible, IComparable
        {
            // An undefined value never matches.
            if (!valueToCheck.isDefined)
                return false;
            return Matches<TValue>(valueToCheck.value);
        }
    }
}
