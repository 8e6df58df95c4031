namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Represents a "Bus" inside NORVOLIN format definition.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("ID:{ID} Type:{Type} {Subtype}")]
	public class NORVOLINFileInterface : ICANSpecInterface
	{
		/// <summary>
		/// ID of the Interface.
		/// Gets or sets the unique ID of the instance.
		/// </summary>
		/// <value>The id.</value>
		public short ID { get; set; }

		/// <summary>
		///   Gets or sets the type of the bus. (Sensor or TMIB)
		/// </summary>
		/// <value>The type of the bus.</value>
		public InterfaceType Type { get; set; }

		/// <summary>
		/// Gets or sets the bus type. 
		/// </summary>
		/// <value>The type of the bus.</value>
		public CANSpecInterfaceSubType Subtype { get; set; }

		/// <summary>
		/// Gets or sets the base ID_ UDT.
		/// </summary>
		/// <value>The base ID_ UDT.</value>
		public int BaseID_UDT { get; set; }

		/// <summary>
		/// Gets or sets the object base id. from <see cref="SFResult" />
		/// </summary>
		/// <value>The object base id.</value>
		public int BaseID_Object { get; set; }

		/// <summary>
		/// Gets or sets the target base id.
		/// </summary>
		/// <value>The target base id.</value>
		public int BaseID_Target { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileInterface"/> class.
		/// </summary>
		public NORVOLINFileInterface()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileInterface"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		public NORVOLINFileInterface(ICANSpecInterface source)
		{
			// Copies every property one by one; new properties have to be added here too or Clone
			// loses them.
			this.ID = source.ID;
			this.Type = source.Type;
			this.Subtype = source.Subtype;
			this.BaseID_UDT = source.BaseID_UDT;
			this.BaseID_Target = source.BaseID_Target;
			this.BaseID_Object = source.BaseID_Object;
		}

		/// <summary>
		/// Clone this item.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// All properties are value types, so this copy shares nothing with the source.
			return new NORVOLINFileInterface(this);
		}
	}
}
