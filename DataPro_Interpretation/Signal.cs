/*
 * Represents one named value decoded from CAN data, with an alias, data type and unit. It can be
 * matched against name lists and read back with optional conversion. Setting the unit appends it
 * to the name, which then takes part in matching. Copies are shallow: Clone and OptimizedClone
 * share Value when it is a reference type.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.App.Settings.App;
using SmartFrame.App.Settings.Module;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [DebuggerDisplay("{Name}: {Value}")]
    public class Signal : ICloneable, IInterpretedSignal, IGetValue
    {
        #region Variables

        object signalValue;
        string name = string.Empty;
        string aliasName = string.Empty;
        DataType dataType;
        DataUnit dataUnit;
        /// <summary>
        /// Not changed by Value or setValue; only the WasSet property and the copy methods set it.
        /// </summary>
        bool wasSet;

        #endregion

        #region Properties

        [LocalizableDisplayName("Name", typeof(Signal))]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [LocalizableDisplayName("Value", typeof(Signal))]
        public object Value
        {
            get { return signalValue; }
            set { signalValue = value; }
        }

        public void setValue(object newValue)
        {
            Value = newValue;
        }

        [LocalizableDisplayName("AliasName", typeof(Signal))]
        public string AliasName
        {
            get { return aliasName; }
            set { aliasName = value; }
        }

        [LocalizableDisplayName("DataType", typeof(Signal))]
        public DataType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        [LocalizableDisplayName("DataUnit", typeof(Signal))]
        public DataUnit DataUnit
        {
            get { return dataUnit; }
            // Each assignment appends the unit text, so Name Speed with unit text m/s becomes
            // Speed [m/s], and a second assignment appends again. Set Name before DataUnit, since
            // setting Name afterwards replaces the suffix.
            set { dataUnit = value; var dataUnitToStringValue = DataUnitToString(value);
                    if (dataUnitToStringValue != "")
                        name += " [" + dataUnitToStringValue + "]";
            }
        }

        [Browsable(false)]
        public bool WasSet
        {
            get { return wasSet; }
            set { wasSet = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A destination with another name is replaced by a memberwise copy. One with the same name
        /// keeps its alias, type and unit and takes only Value and WasSet. Always returns true.
        /// </summary>
        internal bool OptimizedClone(ref Signal copyToSignal)
        {
            if (copyToSignal == null || copyToSignal.Name != Name)
                copyToSignal = MemberwiseClone() as Signal;
            else
                {
                copyToSignal.Value = Value;
                copyToSignal.WasSet = WasSet;
            }
            return true;
        }

        [Browsable(false)]
        public bool IsObjectNumber
        {
            get { return CANSpecHelper.IsObjectNumber(Name) || CANSpecHelper.IsObjectNumberAlias(AliasName); }
        }

        /// <summary>
        /// No templates means no match. Otherwise AliasName is tried before Name against the list
        /// through ParseUtil.StringOnList.
        /// </summary>
        public bool Is(params string[] templates)
        {
            if (templates.Length < 1)
                return false;

            return ParseUtil.StringOnList(AliasName, templates) || ParseUtil.StringOnList(Name, templates);
        }

        /// <summary>
        /// Matches when any one group of templates matches.
        /// </summary>
        public bool Is(params string[][] templates)
        {
            foreach (string[] template in templates)
            {
                if (Is(template))
                    return true;
            }

            return false;
        }

        #endregion

        #region Helpers

        public object Clone()
        {
            return MemberwiseClone() as Signal;
        }

        private string DataUnitToString(DataUnit dataUnit)
        {
            return CANSpecHelper.DataUnitToString(dataUnit);
        }

        #endregion

        #region Constructor

        public Signal() { }

        public Signal(string name, object value)
        {
            this.name = name;
            signalValue = value;
        }

        #endregion


        #region Static

        /// <summary>
        /// Gives a zero of the matching CLR type: 0f for both float types, an empty string for
        /// SP_STRING, 0u for DWord and int 0 for every other type.
        /// </summary>
        public static object initValue(DataType type)
        {
            switch (type)
            {
                case DataType.SP_FLOAT:
                case DataType.SP_IEEE754FLOAT:
                    return 0f;
                case DataType.SP_STRING:
                    return string.Empty;
                case DataType.DWord:
                    return 0u;
                default:
                    return 0;
            }
        }
        #endregion

        #region IGetValue
        /// <summary>
        /// True only when the names match and Value is not null.
        /// </summary>
        public bool GetValue(out object value, params string[] names)
        {
            value = null;
            if (Is(names))
            {
                value = Value;
            }
            return value != null;
        }

        public object GetValue(params string[] names)
        {
            object value = null;
            GetValue(out value, names);
            return value;
        }

        /// <summary>
        /// A name match returns true after converting Value with Convert.ChangeType; conversion
        /// errors are not caught.
        /// </summary>
        public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
        {
            value = default(TValue);

            var _result = false;
            if (Is(names))
            {
                value = (TValue)Convert.ChangeType(Value, typeof(TValue));
                _result = true;
            }

            return _result;
        }

        public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
        {
            TValue value = default(TValue);
            GetValue(out value, names);
            return value;
        }

        /// <summary>
        /// isDefined records whether the names matched.
        /// </summary>
        public DefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
        {
            DefinedValue<TValue> dValue = new DefinedValue<TValue>(refValue, false);
            dValue.isDefined = GetValue<TValue>(out dValue.value, names);
            return dValue;
        }
        #endregion
    }
}
