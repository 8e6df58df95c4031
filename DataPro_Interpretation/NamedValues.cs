/*
 * Stores values by name and looks them up through a list of alternative names. Values are set one
 * at a time or copied from another source. Each GetValue overload resolves its candidate names to
 * the first one that is stored. The typed overloads convert the stored object with
 * Convert.ChangeType and report absence through a bool, a default value or a DefinedValueRO marked
 * not defined.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SmartFrame;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NamedValues : SmartFrame.Basic.CANSpec.IGetValueEnumarable, SmartFrame.Basic.CANSpec.IGetValue, SmartFrame.Basic.CANSpec.ISetValue
    {
        /// <summary>
        /// The dictionary uses the default case-sensitive string comparer, and setting an existing
        /// name overwrites its value.
        /// </summary>
        Dictionary<string, object> items = new Dictionary<string, object>();

        public string[] Names
        {
            get
            {
                return this.items.Keys.ToArray();
            }
        }

        public void SetValue(string name, object value)
        {
            this.items[name] = value;
        }

        /// <summary>
        /// A name whose read from the source throws is skipped while the rest are still copied.
        /// Names already stored are overwritten.
        /// </summary>
        public void SetValue(SmartFrame.Basic.CANSpec.IGetValueEnumarable src)
        {
            foreach (string name in src.Names)
            {	// loop over all available parameters

                try
                {
                    this.items[name] = src.GetValue(name);
                }
                catch
                {
                }
            }	// loop over all available parameters
        }

        /// <summary>
        /// Candidate order decides the result. For example, ("ParNo", "Par_Nr") with both stored
        /// resolves to "ParNo". null means none is stored.
        /// </summary>
        private string findName(params string[] names)
        {
            foreach (string name in names)
            {
                if (this.items.ContainsKey(name))
                {
                    return name;
                }
            }
            return null;
        }

        public bool GetValue(out object value, params string[] names)
        {
            string name = this.findName(names);

            // A value stored under the empty name is treated as absent, because the check rejects
            // empty as well as null.
            if (string.IsNullOrEmpty(name))
            {
                value = null;
                return false;
            }

            value = this.items[name];
            return true;
        }

        public object GetValue(params string[] names)
        {
            string name = this.findName(names);

            if (!string.IsNullOrEmpty(name))
            {
                return this.items[name];
            }
            return null;
        }

        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            object objValue = null;
            // A stored null counts as absent and yields default with false. A failed conversion is
            // not caught and reaches the caller. For example, a stored int 5 requested as double
            // gives 5.0.
            if (this.GetValue(out objValue, names) && objValue != null)
            {
                objValue = Convert.ChangeType(objValue, typeof(TValue));
            }
            value = objValue == null ? default(TValue) : (TValue)objValue;
            return objValue != null;
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);
            this.GetValue<TValue>(out value, names);
            return value;
        }

        /// <summary>
        /// When the names are not found, refValue is kept as the payload but flagged as not
        /// defined.
        /// </summary>
        public SmartFrame.IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            TValue value;
            if (!this.GetValue(out value, names))
            {
                return new DefinedValueRO<TValue>(refValue, false);
            }

            return new DefinedValueRO<TValue>(value, true);
        }
    }
}
