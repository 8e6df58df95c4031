/*
 * Wraps one target's signal list so it can be queried by signal name like a sensor. Every lookup
 * walks the signals in order, casting each to IGetValue, and returns the first signal that reports
 * a match. The object number is read through the same lookup with a fallback name. Name and
 * AliasName are always empty.
 */
using SmartFrame.Basic.CANSpec;
using System.Collections.Generic;
using System;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    class InterpretedTarget : IInterpretedTarget
    {
        List<IInterpretedSignal> InternalSignals { get; set; }

        public IEnumerable<IInterpretedSignal> Signals { get { return InternalSignals; } }
        public string Name { get { return String.Empty; } }

        public string AliasName { get { return String.Empty; } }

        public InterpretedTarget(List<Signal> signals)
        {
            // Copies the list, so later changes to the caller's list do not show up here.
            InternalSignals = new List<IInterpretedSignal>(signals);
        }

        /// <summary>
        /// Returns null when no signal matches either name.
        /// </summary>
        public uint? GetObjectNumber()
        {
            {
                uint objNumber = 0;
                if (this.GetValue(out objNumber, CANSpecHelper.ObjectNumberLookup))
                    return objNumber;
            }

            // backup descision since the value was static sometimes
            {
                uint objNumber = 0;
                if (this.GetValue(out objNumber, "Object_Object_Number"))
                    return objNumber;
            }

            return null;
        }

        public object GetValue(params string[] names)
        {
            object value = null;
            GetValue(out value, names);
            return value;
        }
        /// <summary>
        /// A signal that matches but holds a null Value returns false from Signal.GetValue, so the
        /// search moves on to the next signal.
        /// </summary>
        public bool GetValue(out object value, params string[] names)
        {
            value = null;
            foreach (var signal in Signals)
            {
                if (((IGetValue)signal).GetValue(out value, names))
                    return true;
            }
            return false;
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);
            GetValue(out value, names);
            return value;
        }

        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            value = default(TValue);
            foreach (var signal in Signals)
            {
                if (((IGetValue)signal).GetValue<TValue>(out value, names))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// isDefined records whether any signal matched the names.
        /// </summary>
        public DefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            DefinedValue<TValue> dValue = new DefinedValue<TValue>(refValue, false);
            dValue.isDefined = GetValue<TValue>(out dValue.value, names);
            return dValue;
        }
    }
}
