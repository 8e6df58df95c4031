using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Definition of an incoming sensor.
	/// </summary>
	public class ReadSensorDefinition : ICloneable
	{
		/// <summary>
		/// Offset from first possible ID. [1 ID + 1 ID OffsetID + n ID OffsetID];
		/// </summary>
		public uint IDOffset;

		/// <summary>
		/// Start CAN ID. Generally defined by http://en.wikipedia.org/wiki/Controller_area_network as a whole.
		/// Real ID = ID0 + SensorNo.
		/// </summary>
		public uint ID0
		{
			get
			{
				if (this.PossibleIDs.Count > 0)
					return this.PossibleIDs[0];
				else
					return 0;
			}
		}

		/// <summary>
		/// The number of candidate IDs, not a numeric span between them.
		/// </summary>
		public uint Range
		{
			get
			{
				return (uint)this.PossibleIDs.Count;
			}
		}

		/// <summary>
		/// Number of the sensor on the bus. Generally used with _n_ to determine the CAN message ID.
		/// </summary>
		public int SensorNo;


		/// <summary>
		/// Name of the sensor, as it is used in the appropriate CANDB file.
		/// </summary>
		public string SensorName;

		/// <summary>
		/// Optional alias name for the sensor, as it is also possible to be used in the CANDB file.
		/// </summary>
		public string SensorAliasName;

		/// <summary>
		/// Bus number as used in the description file.
		/// </summary>
		public int BusNo;

		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float XPosOffset;
		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float YPosOffset;
		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float ZPosOffset;
		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float XOrientOffset;
		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float XZOrientOffset;
		/// <summary>
		/// Info for drawing the sensor on the car view.
		/// </summary>
		public float YZOrientOffset;

		/// <summary>
		/// Contains a list of id's to be checked for the bus.
		/// </summary>
		public List<uint> PossibleIDs;

		/// <summary>
		/// Defines, where the id must appear in the given CAN channel, and how the id must be seperated.
		/// </summary>
		public ChannelTriggerMode TriggerMode;

		/// <summary>
		/// Defines if that message is using HeaderMask or a normal SignalDefinition Interpretation.
		/// </summary>
		public MessageInterpretationMask HeaderMessageMask;

		/// <summary>
		/// Defines if that message is using HeaderMask or a normal SignalDefinition Interpretation.
		/// </summary>
		public MessageInterpretationMask LastHeaderMessageMask;
		/// <summary>
		/// Collection of axclisted flow modi in an OR structure
		/// </summary>
		public List<List<MessageFlowElement>> FlowControlList;

		public int HardCoded;


		public int UsageType;


		public OperatorType FeatureSetOperator;


		public List<short> FeatureSetIDs;



		public int DeviceID = -1;

		public SmartFrame.Basic.CANSpec.CANSpecCopyModes CopyMode = CANSpecCopyModes.PerBus;
		/// <summary>
		/// The DatabaseID of the Interface
		/// </summary>
		public short InterfaceID = -1;
		/// <summary>
		/// Reference to be used to buffer sensors in the SW
		/// </summary>
		public Boolean AllowBuffering = true;

        /// <summary>
        /// PossibleIDs and the nested lists of FlowControlList are copied, so the clone can add or
        /// remove entries independently. The MessageFlowElement items and the header masks stay
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            ReadSensorDefinition NewObject = this.MemberwiseClone() as ReadSensorDefinition;

            NewObject.PossibleIDs = new System.Collections.Generic.List<uint>();
            NewObject.PossibleIDs.AddRange(this.PossibleIDs);
            NewObject.FlowControlList = new System.Collections.Generic.List<List<MessageFlowElement>>();
            // FlowControlList must not be null, or cloning throws.
            foreach (System.Collections.Generic.List<MessageFlowElement> FlowElement in this.FlowControlList)
            {
                System.Collections.Generic.List<MessageFlowElement> NewFlowElement = new System.Collections.Generic.List<MessageFlowElement>();
                NewObject.FlowControlList.Add(NewFlowElement);
                foreach (MessageFlowElement DirectData in FlowElement)
                    NewFlowElement.Add(DirectData);
            }

            return NewObject;
        }

        public override string ToString()
        {
            return this.SensorName;
        }
}
}
