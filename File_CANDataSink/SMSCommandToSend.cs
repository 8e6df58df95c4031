/*
 * Specializes SMSCommand for the commands sent on record, hiding ForSequence from the property
 * grid and leaving all serialization to the base class.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Forms;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.File.CANDataSink
{
    [Serializable]
    public class SMSCommandToSend : SMSCommand, ISerializable
    {
        /// <summary>
        /// Browsable(false) keeps the inherited ForSequence out of the grid, while reads and writes
        /// still reach the base value.
        /// </summary>
        [Browsable(false)]
        public new bool ForSequence { get => base.ForSequence; set => base.ForSequence = value; }

        public SMSCommandToSend(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public SMSCommandToSend() : base()
        {
        }

        /// <inheritdoc/>
        public new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
