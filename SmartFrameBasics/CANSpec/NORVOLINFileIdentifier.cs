namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Represents an Identifier
	/// Read from NORVOLIN-File Identifiers block.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("[0x{ID0.ToString(\"X3\")}, 0x{Range.ToString(\"X3\")}, 0x{Offset.ToString(\"X3\")} - {Name}]")]
	public class NORVOLINFileIdentifier : ICANSpecIdentifier
	{
		/// <summary>
		/// Gets the id0.
		/// </summary>
		/// <value>The id0.</value>
		public uint ID0 { get; private set; }

		/// <summary>
		/// Gets the identifiers.
		/// </summary>
		/// <value>The identifiers.</value>
		public uint Range { get; private set; }

		/// <summary>
		/// Gets the offset.
		/// </summary>
		/// <value>The offset.</value>
		public uint Offset { get; private set; }

		/// <summary>
		/// Gets the name or descpripton of this identifier
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileIdentifier"/> class.
		/// </summary>
		/// <param name="id0">The id0.</param>
		/// <param name="range">The identifiers.</param>
		/// <param name="offset">The offset.</param>
		public NORVOLINFileIdentifier(uint id0, uint range, uint offset)
		{
			// The constructor takes range before offset, while the debugger display shows them as
			// ID0, Range, Offset; callers must pass the arguments in constructor order.
			this.ID0 = id0;
			this.Offset = offset;
			this.Range = range;
		}

		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Any ICANSpecIdentifier passes this check, but one that is not a NORVOLINFileIdentifier
			// turns into null through the cast and so compares unequal.
			if (obj == null || !(obj is ICANSpecIdentifier))
			{
				return false;
			}

			return this.Equals(obj as NORVOLINFileIdentifier);
		}

		/// <summary>
		/// Determines whether this instance is equal to another instance of type <see cref="NORVOLINFileIdentifier" />.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns><c>true</c> if [is equal to] [the specified other]; otherwise, <c>false</c>.</returns>
		public bool Equals(NORVOLINFileIdentifier other)
		{
			if (other == null)
			{
				return false;
			}

			// Name takes no part in equality, so two identifiers with the same numbers but
			// different names are equal.
			return (this.ID0 == other.ID0) && (this.Range == other.Range) && (this.Offset == other.Offset);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			// XOR of the three fields is consistent with Equals; fields that swap values between
			// instances give the same hash, which costs only speed.
			return (int)(this.ID0 ^ this.Offset ^ this.Range);
		}

		/// <summary>
		/// Determines whether [is subset of] [the specified other].
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>
		/// <c>true</c> if [is subset of] [the specified other]; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSubsetOf(ICANSpecIdentifier other)
		{
			// The ranges are inclusive: a range of 0x10 starting at 0x100 covers 0x100 to 0x10F. A
			// Range of 0 wraps the uint end value around to a huge number.
			return (this.ID0 >= other.ID0) && (this.ID0 + this.Range - 1 <= other.ID0 + other.Range - 1) && (this.Offset == other.Offset);
		}

		/// <summary>
		/// Determines whether [matches] [the specified can ident].
		/// </summary>
		/// <param name="canIdent">The can ident.</param>
		/// <param name="targetID">The target ID.</param>
		/// <returns>
		/// <c>true</c> if [matches] [the specified can ident]; otherwise, <c>false</c>.
		/// </returns>
		public bool Matches(uint canIdent, uint targetID)
		{
			// Each target shifts the window by Offset: with ID0 0x200, Offset 0x10 and Range 4,
			// target 2 matches idents 0x220 to 0x223.
			uint currentOffset = this.Offset * targetID;

			return CalcUtil.IsInRange<uint>(canIdent, this.ID0 + currentOffset, this.ID0 + currentOffset + (this.Range - 1));
		}
	}
}
