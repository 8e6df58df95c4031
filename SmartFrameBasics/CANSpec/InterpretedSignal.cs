/*
 * Represents one named, unit-tagged signal value decoded from a mask and answers name-based
 * lookups against its Name or AliasName. All mask constructors funnel into the four-argument one,
 * which coerces object-number signals to uint. The GetValue overloads build on each other: the
 * typed out-version converts through Convert.ChangeType, and the defaulting version wraps that
 * result in a DefinedValueRO. Equality and hashing both cover Value, DataUnit, Name and AliasName.
 */
namespace SmartFrame.Basic.CANSpec
{
	using SmartFrame.Basic.CANSpecUtils;

	using System;
	using System.Runtime.CompilerServices;

	public class InterpretedSignal : IInterpretedSignal, IEquatable<InterpretedSignal>
	{
		public string Name { get; private set; }
		public string AliasName { get; private set; }
		public object Value { get; internal set; }
		public DataUnit DataUnit { get; private set; }

		public InterpretedSignal(ISignalMask mask) : this(mask.Name, mask.AliasName, mask.DataUnit, null)
		{ }

		public InterpretedSignal(
			ISignalMask mask,
			SFDataItem data,
			DataFormat usedEndian) : this(mask.Name, mask.AliasName, mask.DataUnit, mask.GetValue(data.Data, usedEndian))
		{ }

		public InterpretedSignal(ISignalMask mask, ushort value) : this(mask.Name, mask.AliasName, mask.DataUnit, value)
		{ }

		public InterpretedSignal(string name, string aliasName, DataUnit unit, object value)
		{
			this.Name = name;
			this.AliasName = aliasName;
			this.DataUnit = unit;

			// Object-number signals are floored to a whole uint, e.g. a decoded 3.7 becomes 3;
			// other values are stored as given.
			if (CANSpecHelper.IsObjectNumber(this.Name) || CANSpecHelper.IsObjectNumberAlias(this.AliasName))
				this.Value = Convert.ToUInt32(Math.Floor(Convert.ToDouble(value)));
			else
				this.Value = value;
		}

		public override string ToString()
		{
			// Signals with the _x unit print in hex without a unit, e.g. name Id with value 31
			// gives "Id: 0x1F".
			if (DataUnit._x.Equals(DataUnit))
				return string.Format("{0}: 0x{1:X}", Name, Value);

			var unitStr = CANSpecHelper.DataUnitToString(this.DataUnit);

			return string.Format("{0}: {1} {2}", Name, Value, unitStr);
		}

		public bool GetValue(out object value, params string[] names)
		{
			value = null;

			// first lookup if the searched name is part of the interpreted object
			if (this.Name.EqualsAny(names) || this.AliasName.EqualsAny(names))
			{
				value = this.Value;
			}
			// A name match whose Value is null still reports false, the same as no match.
			return value != null;
		}

		public object GetValue(params string[] names)
		{
			object value;

			this.GetValue(out value, names);

			return value;
		}

		public bool GetValue<TValue>(out TValue value, params string[] names) where TValue : IConvertible
		{
			value = default(TValue);
			bool result = false;

			// first lookup if the searched name is part of the interpreted object
			if (this.Name.EqualsAny(names) || this.AliasName.EqualsAny(names))
			{
				// convert the value to the generics
				value = (TValue)Convert.ChangeType(this.Value, typeof(TValue));
				result = true;
			}
			return result;
		}

		public TValue GetValue<TValue>(params string[] names) where TValue : IConvertible
		{
			TValue value = default(TValue);

			this.GetValue<TValue>(out value, names);

			return value;
		}

		public IDefinedValue<TValue> GetValue<TValue>(TValue refValue, params string[] names) where TValue : IConvertible
		{
			TValue value;

			// On no match refValue is passed on with false; otherwise the converted value is
			// passed with true.
			if (!this.GetValue<TValue>(out value, names))
				return new DefinedValueRO<TValue>(refValue, false);
			else
				return new DefinedValueRO<TValue>(value, true);
		}

		/// <summary>
		/// Serves as the default hash function.
		/// </summary>
		/// <returns>
		/// A hash code for the current object.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			// Hashes an anonymous object of the same four members that Equals compares, so equal
			// signals get equal hashes.
			return new { this.Value, this.DataUnit, this.Name, this.AliasName }.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			var cast = obj as InterpretedSignal;
			return this.Equals(cast);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(InterpretedSignal other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Names and aliases compare ordinally and case-sensitively, while Value and DataUnit
			// use their own Equals.
			return (Equals(Value, other.Value) && Equals(DataUnit, other.DataUnit) && string.Equals(Name, other.Name, StringComparison.Ordinal) && string.Equals(AliasName, other.AliasName, StringComparison.Ordinal))
				;
		}
	}
}
