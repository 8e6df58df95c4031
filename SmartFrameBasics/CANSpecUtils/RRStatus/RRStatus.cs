using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Base class for device status. The specialization has the purpose to define the table send by the Status command.
    /// It also define the processing of data retrieved.
    /// </summary>
    public abstract class DeviceStatusBase : IDeviceStatus, IGetValue, ISetValue
    {
        /// <summary>
        /// Names set successfully through SetValue(name, value). Only these names are accepted by
        /// the typed GetValue overloads.
        /// </summary>
        private List<string> validParameter = new List<string>();

        protected DeviceStatusBase()
            : base()
        {
        }

        /// <summary>
        /// True once at least one named value has been set.
        /// </summary>
        public bool hasValidParameter
        {
            get { return this.validParameter.Any(); }
        }

        /// <summary>
        /// Retrieve the value associated with the given name
        /// </summary>
        /// <param name="names"></param>
        /// <returns>The value found for the given names, otherwise null.</returns>
        public object GetValue(params string[] names)
        {
            object value = null;
            BatchInstruction.GetValue(out value, this, names);
            return value;
        }

        /// <summary>
        /// Retrieve the value associated with the given name
        /// </summary>
        /// <param name="value"></param>
        /// <param name="names"></param>
        /// <returns>true is name string is a valid property name, 
        /// status is not valid for the given property otherwise false.</returns>
        public bool GetValue(out object value, params string[] names)
        {
            return BatchInstruction.GetValue(out value, this, names);
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            var value = default(TValue);
            this.GetValue<TValue>(out value, names);
            return value;
        }

        /// <summary>
        /// Walks the names and uses the first one that has been set. A failed conversion moves on
        /// to the next name. If none matches, the method returns false and value is the default.
        /// </summary>
        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            foreach (var name in names)
            {
                if (!string.IsNullOrEmpty(name) && this.validParameter.Contains(name))
                {
                    try
                    {
                        object objValue = null;
                        // The lookup receives only the name that matched.
                        bool status = BatchInstruction.GetValue(out objValue, this, name);
                        // A failed lookup or a null value gives default(TValue) rather than an
                        // exception.
                        value = status && objValue != null
                            ? (TValue)Convert.ChangeType(objValue,typeof(TValue)) : default(TValue);
                        return status;
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// If the lookup fails, refValue is returned, marked as not defined.
        /// </summary>
        public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            TValue value;
            if (!this.GetValue<TValue>(out value, names))
            {
                return new DefinedValue<TValue>(refValue, false);
            }
            return new DefinedValue<TValue>(value, true);
        }

        public void SetValue(IGetValueEnumarable source)
        {
            BatchInstruction.SetValue(source, this);
        }

        /// <summary>
        /// Any exception while setting is swallowed. The name is recorded only after the set
        /// succeeds, and it is never added twice.
        /// </summary>
        public void SetValue(string name, object value)
        {
            try
            {
                BatchInstruction.SetValue(name, value, this);
                if (!this.validParameter.Contains(name))
                {
                    this.validParameter.Add(name);
                }
            }
            catch
            {
            }
        }

        public IEnumerable<BatchInstruction> GetBatchParameter()
        {
            return BatchInstruction.GetInstructions(this);
        }

        public int GetParameterNumber(string name)
        {
            return BatchInstruction.GetParameterNumber(name, this);
        }

        public override string ToString()
        {
            return BatchInstruction.ToPrettyString(this);
        }
    }

    /// <summary>
    /// Takes parameters 0 to 4 for the version. Derived tables must number their own fields from 5
    /// upward.
    /// </summary>
    public abstract class VersionStatusBase : DeviceStatusBase
    {
        public const int StatusVerMajor = 0;
        public const int StatusVerMinor = 1;

        [BatchParameterNumber(StatusVerMajor, "", "Major")]
        public uint Major { get; protected set; }
        [BatchParameterNumber(StatusVerMinor, "", "Minor")]
        public uint Minor { get; protected set; }
        [BatchParameterNumber(2, "", "Patch")]
        public uint Patch { get; protected set; }
        [BatchParameterNumber(3, "", "Stage")]
        public byte Stage { get; protected set; }
        [BatchParameterNumber(4, "", "Variant")]
        public byte Variant { get; protected set; }
    }
}
