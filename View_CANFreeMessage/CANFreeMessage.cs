/*
 * Holds one editable CAN message entirely as text (channel name, length, identifier, delay and
 * eight data-byte strings) plus a loop flag and a manipulation flag, and supports binary
 * serialization and cloning. The serialization constructor reads back the same keys that
 * GetObjectData writes. Clone gives the copy its own data-byte array so that editing one message's
 * bytes leaves the other unchanged.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.CANFreeMessage
{
    [Serializable]
    public class CANFreeMessage : ISerializable, ICloneable
    {
        #region Properties
        private string canNumber = "";
        public string CANNumber
        {
            get { return canNumber; }
            set { canNumber = value; }
        }
       
        /// <summary>
        /// The default length is the text "8"; the form's ParseLength accepts only 0 to 8 once the
        /// text is parsed.
        /// </summary>
        string length = "8";
        public string Length
        {
            get { return length; }
            set { length = value; }
        }

        string identifier = "";
        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        string delay = "0";
        public string Delay
        {
            get { return delay; }
            set { delay = value; }
        }

        /// <summary>
        /// The default is eight "0" texts. The form's SendFreeMessage reads indices 0 to 7, so any
        /// array assigned here needs at least eight entries.
        /// </summary>
        string[] dataBytes = {"0","0","0","0","0","0","0","0" };
        public string[] DataBytes
        {
            get { return dataBytes; }
            set { dataBytes = value; }
        }

        bool forLoop = false;
        public bool ForLoop
        {
            get { return forLoop; }
            set { forLoop = value; }
        }

        bool forManipulation = false;
        public bool ForManipulation
        {
            get { return forManipulation; }
            set { forManipulation = value; }
        }
        #endregion

        public CANFreeMessage()
        {

        }
        public CANFreeMessage(SerializationInfo info, StreamingContext context)
        {
            this.canNumber = info.GetString("CANNumber");         
            this.length = info.GetString("Length");
            this.identifier = info.GetString("Identifier");
            this.delay = info.GetString("Delay");
            // Field initializers run before the constructor body, so dataBytes is still the
            // default string[] here and GetType() yields the array type.
            this.dataBytes = (string[])info.GetValue("DataBytes", dataBytes.GetType());
            this.forLoop = info.GetBoolean("ForLoop");
            // When the key is absent, GetBoolean throws; the empty catch keeps forManipulation at
            // its default of false.
            try
            {
                this.forManipulation = info.GetBoolean("ForManipulation");
            }
            catch { }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CANNumber", canNumber);            
            info.AddValue("Length", length);
            info.AddValue("Identifier", identifier);
            info.AddValue("Delay", delay);
            info.AddValue("DataBytes", dataBytes, dataBytes.GetType());
            info.AddValue("ForLoop", forLoop);
            info.AddValue("ForManipulation", forManipulation);

        }

        public object Clone()
        {
            // MemberwiseClone copies the array reference, so a new array is allocated below and
            // each entry is copied into it.
            CANFreeMessage fm = this.MemberwiseClone() as CANFreeMessage;
            fm.dataBytes = new string[8];
            for (int i = 0; i < this.DataBytes.Length; i++)
            {
                fm.DataBytes[i] = this.DataBytes[i];
            }
            return fm;
        }

    }
}
