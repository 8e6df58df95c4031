using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Class to store basic types. Provides PropertyChanged event when value changes.
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    [Serializable]
    [DebuggerDisplay("{Value}")]
    public class MutableData<TData> : INotifyPropertyChangedImpl, IEquatable<MutableData<TData>>
    {
        TData value;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public TData Value
        {
            get { return value; }
            set
            {
                // object.Equals defers to the stored value's Equals (boxing value types), so
                // assigning an equal value raises no PropertyChanged.
                if (!Equals(this.value, value))
                {
                    this.value = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MutableData{TData}"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public MutableData(TData data)
        {
            // Goes through the setter, so a starting value that differs from default(TData)
            // already raises PropertyChanged during construction.
            this.Value = data;
        }
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Value?.ToString();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The hash follows the current Value, so an instance kept as a dictionary key or set
            // member must not have Value changed while it is stored.
            return Value?.GetHashCode() ?? 0;
        }
        /// <summary>
        /// Returns a Boolean value indicating whether two instances of <see cref="MutableData{TData}" /> are equal.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance. </param>
        /// <returns>
        /// true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MutableData<TData>);
        }
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MutableData<TData> other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if ((null == Value) || (null == other.value)) return (null == Value) && (null == other.value);
            return Value.Equals(other.Value);
        }

        /// <summary>
        /// Implements the <c>==</c> operator.
        /// </summary>
        /// <param name="data1">The first data.</param>
        /// <param name="data2">The second data.</param>
        /// <returns>Returns a Boolean value indicating whether two instances of <see cref="MutableData{TData}"/> are equal.</returns>
        public static bool operator ==(MutableData<TData> data1, MutableData<TData> data2)
        {
            return ReferenceEquals(data1, null) ? ReferenceEquals(data2, null) : data1.Equals(data2);
        }
        /// <summary>
        /// Implements the <c>!=</c> operator.
        /// </summary>
        /// <param name="data1">The first data.</param>
        /// <param name="data2">The second data.</param>
        /// <returns>Returns a Boolean value indicating whether two instances of <see cref="MutableData{TData}"/> are not equal.</returns>
        public static bool operator !=(MutableData<TData> data1, MutableData<TData> data2)
        {
            return !(data1 == data2);
        }
        /// <summary>
        /// Performs an implicit conversion from <see cref="MutableData{TData}" /> to <typeparamref name="TData" />.
        /// </summary>
        /// <param name="data">The instance to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator TData(MutableData<TData> data)
        {
            // A null instance throws NullReferenceException here.
            return data.Value;
        }
        /// <summary>
        /// Performs an implicit conversion from <typeparamref name="TData" /> to <see cref="MutableData{TData}" />.
        /// </summary>
        /// <param name="data">The instance to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator MutableData<TData>(TData data)
        {
            // Creates a new instance each time, so assigning a raw TData to a MutableData variable
            // replaces the object; handlers attached to the old instance see no change.
            return new MutableData<TData>(data);
        }
    }

    /// <summary>
    /// Class to store basic types. Provides PropertyChanged event when value changes.
    /// </summary>
    /// <typeparam name="TData1">The type of the first data.</typeparam>
    /// <typeparam name="TData2">The type of the second data.</typeparam>
    [Serializable]
    public class MutableData<TData1, TData2> : INotifyPropertyChangedImpl, IEquatable<MutableData<TData1, TData2>>
    {
        /// <summary>
        /// Each value raises its own notification when it changes; setting both can give two
        /// events.
        /// </summary>
        TData1 value1;
        TData2 value2;
        /// <summary>
        /// Gets or sets the value1.
        /// </summary>
        /// <value>
        /// The value1.
        /// </value>
        public TData1 Value1
        {
            get { return value1; }
            set
            {
                if (!Equals(value1, value))
                {
                    value1 = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the value2.
        /// </summary>
        /// <value>
        /// The value2.
        /// </value>
        public TData2 Value2
        {
            get { return value2; }
            set
            {
                if (!Equals(value2, value))
                {
                    value2 = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MutableData{TData1, TData2}"/> class.
        /// </summary>
        /// <param name="data1">The data1.</param>
        /// <param name="data2">The data2.</param>
        public MutableData(TData1 data1, TData2 data2)
        {
            // Value1 is set and announced before Value2.
            this.Value1 = data1;
            this.Value2 = data2;
        }
        /// <summary>
        /// Returns a System.String that represents the current object.
        /// </summary>
        /// <returns>
        /// A System.String that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return $"[{Value1}, {Value2}]";

        }
        /// <summary>
        /// Determines whether the specified <see cref="MutableData{TData1, TData2}" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="MutableData{TData1, TData2}" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="MutableData{TData1, TData2}" />, is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MutableData<TData1, TData2> other)
        {
            // No == operator is declared for this type, so this is a reference check against null.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return EqualityComparer<TData1>.Default.Equals(Value1, other.Value1) &&
                   EqualityComparer<TData2>.Default.Equals(Value2, other.Value2);
        }
        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" />, is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Runtime types must match exactly, so a subclass instance never equals a base
            // instance here, even with equal values.
            if (obj.GetType() != GetType())
                return false;

            return Equals((MutableData<TData1, TData2>)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 before combining makes swapped values usually hash differently;
            // null values hash as 0. Example: hashes 1 and 2 give (1*397)^2 = 399, swapped they
            // give 795.
            return (EqualityComparer<TData1>.Default.GetHashCode(Value1) * 397) ^
                   EqualityComparer<TData2>.Default.GetHashCode(Value2);
        }
    }
}
