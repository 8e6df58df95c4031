/*
 * Supplies two base implementations of lookup by a list of candidate names, where the first name
 * that hits wins. GetValueFromDictionaryImpl searches a string-keyed dictionary.
 * InterpretedSignalsContainerImpl searches the Signals that a subclass provides, in two passes:
 * first a signal whose name or alias matches exactly, then the first signal whose own lookup
 * succeeds. Each variant has overloads for a raw object, a typed value converted with
 * Convert.ChangeType, and a DefinedValueRO that also reports whether anything was found.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    public abstract class GetValueFromDictionaryImpl : IGetValue
    {
        protected IDictionary<string, Object> Values { get; set; }

        public GetValueFromDictionaryImpl()
        {
            this.Values = new Dictionary<string, Object>();
        }

        public Object GetValue(params string[] names)
        {
            Object value = null;

            this.GetValue(out value, names);

            return value;
        }

        /// <summary>
        /// Names are tried in order. A key that is present ends the search with true, even when its
        /// stored value is null.
        /// </summary>
        public bool GetValue(out Object value, params string[] names)
        {
            value = null;

            bool result = false;

            foreach (string name in names)
            {
                if (Values.ContainsKey(name))
                {
                    result = true;

                    value = Values[name];

                    break;
                }
            }

            return result;
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);

            GetValue(out value, names);

            return value;
        }

        /// <summary>
        /// Conversion uses Convert.ChangeType. For example, a stored string "12" read as int gives
        /// 12, while a value that cannot be converted throws instead of returning false.
        /// </summary>
        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            value = default(TValue);

            Object objValue = null;

            bool result = false;

            foreach (string name in names)
            {
                if (Values.TryGetValueNotNull(name, out objValue))
                {
                    value = (TValue)Convert.ChangeType(objValue, typeof(TValue));

                    result = true;

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// When no name hits, refValue is wrapped with defined = false, so callers can tell a
        /// fallback from a real value.
        /// </summary>
        public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            TValue value;

            if (!GetValue<TValue>(out value, names))
            {
                // create an undefined value

                return new DefinedValueRO<TValue>(refValue, false);
            }

            // create a defined value

            return new DefinedValueRO<TValue>(value, true);
        }
    }

    public abstract class InterpretedSignalsContainerImpl : IInterpretedSignalsContainer
    {
        public abstract IEnumerable<IInterpretedSignal> Signals { get; }

        /// <summary>
        /// Returns false both when nothing matches and when the matching value is null.
        /// </summary>
        public bool GetValue(out Object value, params string[] names)
        {
            value = this.GetValue(names);

            return value != null;
        }

        public Object GetValue(params string[] names)
        {
            Object value = null;

            if (this.Signals != null)
            {
                // first try with an exact match, so an alias and a modified name vars does not overwrite each other
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    // A signal matching by name or alias settles the lookup, and its answer is
                    // returned even if null, without trying later signals.
                    if (CompareUtils.AnyReferenceEquals(signal.Name, names) || CompareUtils.AnyReferenceEquals(signal.AliasName, names))
                        return ((IGetValue)signal).GetValue(names);
                }

                // as an alternative name, search with a match that contains the name
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    // Second pass: the first signal whose own lookup succeeds supplies the value.
                    if (signal.GetValue(out value, names))
                        return value;
                }
            }

            return null;
        }

        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            value = default(TValue);

            if (this.Signals != null)
            {
                // first try with an exact match, so an alias and a modified name vars does not overwrite each other
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    // As in the untyped version, the first exact match decides, so a failed
                    // conversion there returns false without going on to the second pass.
                    if (CompareUtils.AnyReferenceEquals(signal.Name, names) || CompareUtils.AnyReferenceEquals(signal.AliasName, names))
                        return ((IGetValue)signal).GetValue(out value, names);
                }

                // as an alternative name, search with a match that contains the name
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    if (((IGetValue)signal).GetValue(out value, names))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns default(TValue) when nothing is found, which cannot be told apart from a real
        /// default value.
        /// </summary>
        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);

            GetValue(out value, names);

            return value;
        }

        public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            TValue value;

            if (!GetValue<TValue>(out value, names))
            {
                // create an undefined value

                return new DefinedValueRO<TValue>(refValue, false);
            }

            // create a defined value

            return new DefinedValueRO<TValue>(value, true);
        }

        /// <summary>
        /// Returns the signal itself rather than its value, using the same exact-match pass and
        /// then EqualsAny on name and alias. Returns null when Signals is null or nothing matches.
        /// </summary>
        public IInterpretedSignal GetSignal(params string[] names)
        {
            if (this.Signals != null)
            {
                // first try with an exact match, so an alias and a modified name vars does not overwrite each other
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    if (CompareUtils.AnyReferenceEquals(signal.Name, names) || CompareUtils.AnyReferenceEquals(signal.AliasName, names))
                        return signal;
                }
                // as an alternative name, search with a match that contains the name
                foreach (IInterpretedSignal signal in this.Signals)
                {
                    if (signal.Name.EqualsAny(names) || signal.AliasName.EqualsAny(names))
                        return signal;
                }
            }

            return null;
        }
    }
}
