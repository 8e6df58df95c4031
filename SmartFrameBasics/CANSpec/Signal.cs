/*
 * Holds one named signal value with its alias, data type and unit, either created directly from a
 * name and value or filled from a signal interpretation mask with a type-appropriate starting
 * value. Callers look signals up through Is, which tests the alias first and then the name against
 * one or more template sets. The GetValue overloads build on Is to return the raw, converted or
 * flagged value. Clone and OptimizedClone copy signals between cycles, and Equals and GetHashCode
 * use the same six members.
 */
using JetBrains.Annotations;
using SmartFrame.Basic.CANSpecUtils;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// This class contains a signal.
	/// </summary>
	[DebuggerDisplay("{Name}: {Value}")]
	public class Signal : ICloneable, IEquatable<Signal>, IInterpretedSignal, IGetValue
	{
		/// <summary>
		/// The initial value of the given type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static object initValue(DataType type)
		{
			// Returns a boxed zero whose runtime type matches the data type, so later type checks
			// on Value see the expected CLR type; any type not listed gets an int 0.
			switch (type) {
				case SmartFrame.Basic.CANSpec.DataType.SP_FLOAT:
				case SmartFrame.Basic.CANSpec.DataType.SP_IEEE754FLOAT:
					return 0.0f;

				case SmartFrame.Basic.CANSpec.DataType.SP_STRING:
					return string.Empty;
				case SmartFrame.Basic.CANSpec.DataType.SP_UINTEGER:
					return (uint)0;

				case SmartFrame.Basic.CANSpec.DataType.SP_INT8:
					return (SByte)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_INT16:
					return (Int16)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_INT64:
					return (Int64)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_UINT8:
					return (Byte)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_UINT16:
					return (UInt16)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_UINT64:
					return (UInt64)0;
				case SmartFrame.Basic.CANSpec.DataType.SP_IEEE754DOUBLE:
					return 0.0;

				default:
					return 0;
			}
		}

		private string name = string.Empty;


		private object signalValue;

		private string aliasName = string.Empty;
		private DataType dataType;

		private DataUnit dataUnit;

		private bool wasSet;

		public Signal() { }

		public Signal(string name, object value)
		{
			this.name = name;
			this.signalValue = value;
		}

		public Signal(ISignalInterpretation Mask)
			: this()
		{
			// Name must be set before DataUnit, because the DataUnit setter appends the unit text
			// to whatever name is present at that moment.
			this.Name = Mask.Name;
			this.AliasName = Mask.AliasName;
			this.DataType = Mask.DataType;
			this.DataUnit = Mask.DataUnit;

			// A constant mask with a non-null constant keeps that constant. Otherwise a scaled
			// mask, for example resolution 0.1 or offset -40, starts at 0.0f whatever its raw
			// type, and an unscaled mask starts at the zero of its own type.
			this.Value = Mask.IsConstant && Mask.ConstantValue != null ? Mask.ConstantValue : initValue(((Mask.Resolution != 1.0) || (Mask.Offset != 0)) ? DataType.SP_FLOAT : Mask.DataType);
			if (Mask is ISignalInterpretationExt) {
				this.SetInterval(Mask as ISignalInterpretationExt);
			}
		}

		[Browsable(false)]
		public float IntervalMin { get; private set; }

		[Browsable(false)]
		public float IntervalMax { get; private set; }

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
			set
			{
				dataUnit = value;
				string dataUnitString = DataUnitToString(value);
				// Each assignment of a unit with non-empty text appends another " [unit]" suffix,
				// so assigning a unit twice repeats it in the name.
				if (dataUnitString != "")
				{
					name = name + " [" + dataUnitString + "]";
				}
			}
		}

		[Browsable(false)] public bool WasSet
		{
			get { return wasSet; }
			set { wasSet = value; }
		}

		internal bool OptimizedClone(ref Signal copyToSignal)
		{
			// The target object is reused only when it already carries the same name. In that case
			// only Value and WasSet are overwritten, and the target's alias, type and unit stay as
			// they were. Either way the result is true.
			if (copyToSignal == null || copyToSignal.Name != this.Name)
				copyToSignal = MemberwiseClone() as Signal;
			else {
				copyToSignal.Value = Value;
				copyToSignal.WasSet = WasSet;
			}
			return true;
		}

		[Browsable(false)]
		public bool IsObjectNumber
		{
			get
			{
				return CANSpecHelper.IsObjectNumber(this.Name) || CANSpecHelper.IsObjectNumberAlias(this.AliasName);
			}
		}

		/// <summary>
		/// Is the given signal matching any of the templates
		/// </summary>
		/// <param name="templates">Strings and Arrays of Strings</param>
		/// <returns>True if any Template fits</returns>
		public bool Is([NoEnumeration] params string[] templates)
		{
			// An empty template set never matches.
			if (templates.Length < 1)
				return false;

			// A match on the alias wins, and the name is tested only when the alias fails.
			if (ParseUtil.StringOnList(AliasName, templates))
				return true;

			// fallback
			return ParseUtil.StringOnList(Name, templates);
		}

		/// <summary>
		/// Is the given signal matching any of the templates
		/// </summary>
		/// <param name="templates">Strings and Arrays of Strings</param>
		/// <returns>True if any Template fits</returns>
		public bool Is([NoEnumeration] params string[][] templates)
		{
			foreach (string[] s in templates) {
				if (Is(s))
					return true;
			}
			return false;
		}

		private void SetInterval(ISignalInterpretationExt Mask)
		{
			// Example: offset 10, resolution 0.5 and 8 bits give IntervalMin -5 and IntervalMax
			// (256 - 10) * 0.5 = 123.
			IntervalMin = -((float)Math.Abs(Mask.Offset) * Mask.Resolution);
			IntervalMax = Convert.ToSingle((Math.Pow(2, Mask.NoOfBits) - Mask.Offset) * Mask.Resolution);
		}

		public object Clone()
		{
			// This is a shallow copy, so a reference-typed Value object is shared with the
			// original.
			return this.MemberwiseClone() as Signal;
		}

		private string DataUnitToString(DataUnit dataUnit)
		{
			return CANSpecHelper.DataUnitToString(dataUnit);
		}

		public bool GetValue(out object value, params string[] names)
		{
			value = null;
			if (Is(names)) {
				value = this.Value;
			}

			// Returns false both when no template matches and when the matching signal's Value is
			// null.
			return value != null;
		}

		public object GetValue(params string[] names)
		{
			object value;
			GetValue(out value, names);
			return value;
		}


		public bool GetValue<TValue>(out TValue value, params string[] names)
			where TValue : IConvertible
		{
			value = default(TValue);
			bool ret = false;
			if (Is(names)) {
				// Convert.ChangeType throws when Value cannot be converted to TValue, including
				// when Value is null and TValue is a value type.
				value = (TValue)Convert.ChangeType(this.Value, typeof(TValue));
				ret = true;
			}

			return ret;
		}

		public TValue GetValue<TValue>(params string[] names)
			where TValue : IConvertible
		{
			TValue value;
			GetValue<TValue>(out value, names);
			return value;
		}

		public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names)
			where TValue : IConvertible
		{
			TValue value;
			if (!GetValue<TValue>(out value, names)) {
				// When nothing matches, the caller's reference value comes back marked as not
				// defined.
				return new DefinedValueRO<TValue>(refValue, false);
			}
			return new DefinedValueRO<TValue>(value, true);
		}

		#region Equals and GetHashCode implementation
		public override int GetHashCode()
		{
			// Hashes the same six members that Equals compares, so equal signals produce equal
			// hash codes.
			return new { this.Value, this.DataUnit, this.DataType, this.WasSet, this.Name, this.AliasName }.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as Signal);
		}

		public bool Equals(Signal other)
		{
			// If parameter is null, return false.
			if (Object.ReferenceEquals(other, null)) {
				return false;
			}

			// Optimization for a common success case.
			if (Object.ReferenceEquals(this, other)) {
				return true;
			}

			// Name and alias are compared ordinally and case-sensitively, and Value is compared
			// with object.Equals, so a boxed 0 int and a boxed 0.0f are not equal.
			return
				object.Equals(this.Value, other.Value)
				&& object.Equals(this.DataUnit, other.DataUnit)
				&& object.Equals(this.DataType, other.DataType)
				&& object.Equals(this.WasSet, other.WasSet)
				&& String.Equals(this.Name, other.Name, StringComparison.Ordinal)
				&& String.Equals(this.AliasName, other.AliasName, StringComparison.Ordinal);
		} 
		#endregion
	}
}
