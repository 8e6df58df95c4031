using System;
using System.Text;
using System.Runtime.InteropServices;
using SmartFrame.Basic;
using System.Diagnostics;
using System.ComponentModel;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// CAN message data item with at most eight data bytes. The debugger shows the identifier as
    /// three hex digits followed by the data bytes.
    /// </summary>
    [DebuggerDisplay("0x{Ident.ToString(\"X3\")} - {DataString}")]
    [System.Runtime.Serialization.DataContract(
        Namespace = "http://schemas.branetor.de/SmartFrameServices/Types"
    )]
    public class CANData : SFDataItem
    {
        /// <summary>
        /// Gets or sets the read value.
        /// </summary>
        /// <value>The read value.</value>
        [LocalizableDisplayName("ReadReturnValue", typeof(CANData))]
        [Browsable(true)]

        [System.Runtime.Serialization.DataMember(IsRequired = true)]
        public override int ReadReturnValue { get; set; }

        /// <summary>
        /// Gets or sets a value which indicates when all available data should be flushed immediately, or if data may be buffered.
        /// </summary>
        /// <remarks>This value is not persistent. If false, it is no need to read an CANData item back into the view.</remarks>
        [Browsable(false)]

        [System.Runtime.Serialization.DataMember(IsRequired = true)]
        public bool ForceSendingPause { get; set; }

        /// <summary>
        /// The type of the CAN Message
        /// </summary>
        [LocalizableDisplayName("CanMessageType", typeof(CANData))]
        [Browsable(false)]

        [System.Runtime.Serialization.DataMember(IsRequired = true)]
        public CANMessageType CanMessageType { get; set; }

        /// <summary>
        /// A CAN frame carries at most 8 data bytes. The default constructor and Update reset
        /// DataLength to this value.
        /// </summary>
        protected override int MaxDataLength { get { return 8; } }

        public override string Type {
            get { return "CAN"; }
        }

        /// <summary>
        /// Not part of data item, only for transport via port
        /// </summary>
        [Browsable(false)]

        [System.Runtime.Serialization.DataMember(IsRequired = true)]
        public override uint PortID {
            get {
                return base.PortID;
            }
            set {
                base.PortID = value;
            }
        }

        /// <summary>
        /// Not part of data item, only for transport via port
        /// </summary>
        [Browsable(false)]
        public override byte PortIdx {
            get {
                return base.PortIdx;
            }
        }


        public CANData() {
            DataLength = MaxDataLength;
        }

        public CANData(int dataLength) {
            DataLength = dataLength;
        }


        /// <summary>
        /// Creates an independet copy of <paramref name="inData"/>.
        /// </summary>
        /// <param name="inData">A CANData instance</param>
        public CANData(CANData inData) {
            this.Update(inData);
            // update CANData
            this.ReadReturnValue = inData.ReadReturnValue;
            this.CanMessageType = inData.CanMessageType;
            this.ForceSendingPause = inData.ForceSendingPause;
        }

        /// <summary>
        /// Copies the base item and the CAN-specific fields from other. DataLength is set to the
        /// maximum before base.Update runs.
        /// </summary>
        public void Update( CANData other ) {
            DataLength = MaxDataLength;
            base.Update(other);
            // update CANData
            this.ReadReturnValue = other.ReadReturnValue;
            this.CanMessageType = other.CanMessageType;
            ForceSendingPause = other.ForceSendingPause;
        }


        public CANData(CDRNGMessageFrame mf, long hostFreq, int FileTimeRef) {
            Ident = mf.CanId;
            DataLength = MaxDataLength;
            DataLength = mf.DataLength;
            // Copies only the first DataLength bytes, so mf.CanMessage must hold at least
            // mf.DataLength bytes.
            for (int i = 0; i < DataLength; i++) {
                data[i] = mf.CanMessage[i];
            }
            this.CAN = mf.CanBus;
            this.CANTime = (ulong)mf.Cantime;
            this.HostTime = mf.LocalRefTimeCounter;
            this.HostTimeFreq = hostFreq;
            this.FileTime = FileTimeRef;
            this.ReadReturnValue = mf.DataType;
        }


        [Obsolete]
        public CANData(LANCANMessage mf) {
            Ident = mf.Ident;
            DataLength = MaxDataLength;
            DataLength = (int)mf.DataLength;
            for (int i = 0; i < DataLength; i++) {
                data[i] = mf.Data[i];
            }
            this.CANTime = (ulong)mf.TimeStamp;
        }

        /// <summary>
        /// Returns an empty string unless DataLength is between 1 and MaxDataLength.
        /// </summary>
        protected override string DataToString() {
            // Check validity of params
            if ((DataLength <= 0) || (DataLength > this.MaxDataLength)) {
                return string.Empty;
            }
            // Build data string
            StringBuilder sb = new StringBuilder(25);
            // Bytes are written from the highest index down, so data {0x01, 0x02} shows 0x02
            // first. Only the first byte written uses ByteFormat; the rest use FollowByteFormat.
            for (int i = DataLength - 1; i >= 0; i--) {
                sb.AppendFormat(
                    i < DataLength - 1 ? FollowByteFormat : ByteFormat,
                    this.data[i]
                    );
            }
            // return string
            return sb.ToString();
        }

        public override object Clone() {
            return new CANData(this);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Only another CANData can be equal, and equality is then decided by the base. The hash
        /// code also comes from the base, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj) {
            CANData casted = obj as CANData;
            return (null != casted) && base.Equals(obj);
        }

        /// <summary>
        /// The archive holds the 4-byte ReadReturnValue followed by the base archive. WriteArchive
        /// and ReadArchive must keep this order.
        /// </summary>
        public override int GetArchiveLength() {
            return Marshal.SizeOf(ReadReturnValue) + base.GetArchiveLength();
        }

        public override void WriteArchive(System.IO.BinaryWriter bw) {
            bw.Write(ReadReturnValue);
            base.WriteArchive(bw);
        }

        public override void ReadArchive(System.IO.BinaryReader br) {
            ReadReturnValue = br.ReadInt32();
            base.ReadArchive(br);
        }
    }
}
