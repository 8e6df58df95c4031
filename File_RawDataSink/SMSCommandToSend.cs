using System;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.File.RawDataSink
{


	/// <summary>
	/// This SMSCommand-Class only holds the reference and the appearence of the type.
	/// </summary>

    [Serializable]
    public class SMSCommandToSend : View.SMSCommand.SMSCommand, ISerializable
    {
        /// <summary>
        /// Deserialization constructor; all field reading is left to the base class, since this
        /// type adds no state of its own.
        /// </summary>
        public SMSCommandToSend(SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
        }

        public SMSCommandToSend()
            : base()
        {
        }

        /// <summary>
        /// Hides rather than overrides the base method and only forwards to it, so the serialized
        /// data matches the base type.
        /// </summary>
        public new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
