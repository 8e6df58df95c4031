/*
 * Models DoCAN transport frames (single, first, consecutive and flow control) as byte arrays whose
 * first byte holds the frame type in its upper nibble. It also gathers a segmented message into a
 * multi-frame made of one first frame plus a list of consecutive frames. Each concrete frame
 * encodes itself with GetData and decodes raw CAN data with SetData, while GetPayload returns only
 * the bytes after the protocol header. The multi-frame forwards its addressing and bus properties
 * to its member frames. It reports completeness by comparing the payload bytes collected so far
 * against the total length announced in the first frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace SmartFrame.Basic.Protocol.DoCAN
{
    /// <summary>
    /// Addressing, message type and bus are plain auto-properties here, while Type and Length read
    /// as defaults until a subclass overrides them alongside the three data methods.
    /// </summary>
    public abstract class CANFrameBase : ICANFrame, IGetData<byte[]>, ISetData<byte[]>, IGetPayload<byte[]>, IUDSAddressing<byte>
    {
        #region ICANDataObject

        public virtual int Length { get; }

        public abstract byte[] GetData();

        #endregion

        #region ICANFrame

        public virtual MessageTypes MessageType { get; set; }

        public virtual byte SourceAddress { get; set; }

        public virtual byte TargetAddress { get; set; }

        public virtual TargetAddressTypes TargetAddressType { get; set; }
        public virtual byte RemoteAddress { get; set; }

        public virtual int Bus { get; set; }

        public virtual FrameTypes Type { get; }

        public abstract void SetData(byte[] source);

        public override string ToString()
        {
            // Passes the encoded frame and 8 to Helper.StuffData, then renders the result as hex
            // joined by single spaces.
            return ParseUtil.ByteArrayToHexString(Helper.StuffData(GetData(), 8), " ");
        }

        #endregion

        #region IGetPayload

        public abstract byte[] GetPayload();

        #endregion
    }

    public class CANSingleFrame : CANFrameBase
    {
        #region Constants

        /// <summary>
        /// Payload limits for a single frame; the non-normal limit is one byte less than the normal
        /// one.
        /// </summary>
        public static readonly int MaxPayloadLengthNormalAddressing = 7;
        public static readonly int MaxPayloadLengthNonNormalAddresing = 6;

        #endregion

        public override FrameTypes Type => FrameTypes.SingleFrame;

        /// <summary>
        /// Reads Payload directly, so it throws while Payload is still unset after the
        /// parameterless constructor.
        /// </summary>
        public override int Length => Payload.Length;

        public byte[] Payload { get; set; }

        #region Constructors

        public CANSingleFrame()
        {

        }

        public CANSingleFrame(int length)
        {
            // Accepts 1 to 7, so the count always fits the low nibble of the header byte that
            // GetData builds.
            if (length == 0 || length > MaxPayloadLengthNormalAddressing)
            {
                throw new ArgumentOutOfRangeException("length must be betweeen 1 and 7");
            }
            Payload = new byte[length];
        }

        public CANSingleFrame(byte[] payload)
        {
            // The array is stored as given, without the 1 to 7 check of the length constructor.
            Payload = payload;
        }

        #endregion


        #region ICANDataObject

        public override byte[] GetData()
        {
            byte[] result = new byte[1 + Length];
            // Header byte has the frame type in its upper nibble and the payload count in its
            // lower nibble; e.g. a 3-byte payload yields a 4-byte array whose first byte ends in
            // 0x3.
            result[0] = (byte)((byte)Type << 4 | Length);
            Buffer.BlockCopy(Payload, 0, result, 1, Length);
            return result;
        }

        #endregion

        public override void SetData(byte[] source)
        {
            if (source.Length < 2 || source.Length > 8)
            {
                throw new ArgumentException("source must be between 2 and 8 bytes long.");
            }

            // Payload size comes from the header nibble, not from source.Length, so trailing
            // padding is dropped; e.g. an 8-byte source whose first byte ends in 0x2 gives a
            // 2-byte payload.
            int len = source[0] & 0xF;
            Payload = new byte[len];
            Buffer.BlockCopy(source, 1, Payload, 0, len);
        }


        #region IGetPayload

        public override byte[] GetPayload()
        {
            return Payload;
        }
        #endregion
    }

    public class CANFirstFrame : CANFrameBase
    {
        #region Constants

        /// <summary>
        /// Eight data bytes minus the two header bytes give 6; the non-normal size is one byte
        /// less.
        /// </summary>
        public static readonly int PayloadLengthNormalAddressing = 6;
        public static readonly int PayloadLengthNonNormalAdressing = 5;

        #endregion

        #region CANFrame

        public override FrameTypes Type => FrameTypes.FirstFrame;

        /// <summary>
        /// Always reports Physical, and assigned values are discarded; the consecutive, flow
        /// control and multi-frame classes behave the same way.
        /// </summary>
        public override TargetAddressTypes TargetAddressType
        {
            get
            {
                return TargetAddressTypes.Physical;
            }
            set
            {

            }

        }

        #endregion

        /// <summary>
        /// Only the low 12 bits are encoded by GetData, so values above 0xFFF do not fit the
        /// two-byte header.
        /// </summary>
        public ushort TotalPayloadLength { get; set; }

        public override int Length => Payload.Length;

        public byte[] Payload { get; private set; }

        /// <summary>
        /// The buffer size is fixed here by the addressing mode, and SetData copies into this same
        /// buffer rather than reallocating it.
        /// </summary>
        public CANFirstFrame(bool normalAddressing)
        {
            Payload = new byte[normalAddressing ? PayloadLengthNormalAddressing : PayloadLengthNonNormalAdressing];
        }

        public override byte[] GetData()
        {
            if (Length < Payload.Length)
            {
                throw new InvalidOperationException("Length must be greater than six.");
            }

            byte[] result = new byte[8];
            // Splits the 12-bit total across the header; e.g. TotalPayloadLength 0x123 puts 0x1 in
            // the low nibble of byte 0 and 0x23 in byte 1.
            result[0] = (byte)((byte)Type << 4 | (TotalPayloadLength >> 8));
            result[1] = (byte)(TotalPayloadLength & 0xFF);
            Buffer.BlockCopy(Payload, 0, result, 2, Length);
            return result;
        }

        public override void SetData(byte[] source)
        {
            if (source.Length != 8)
            {
                throw new ArgumentException("Source must be 8 bytes long.");
            }
            TotalPayloadLength = (ushort)((source[0] & 0xF) << 8 | source[1]);
            // Fills the existing buffer from source byte 2 onward; with the 5-byte non-normal
            // buffer, source byte 7 is not copied.
            Buffer.BlockCopy(source, 2, Payload, 0, Payload.Length);

        }

        #region IGetPayload

        public override byte[] GetPayload()
        {
            return Payload;
        }
        #endregion
    }

    public class CANConsecutiveFrame : CANFrameBase
    {
        #region Constants

        public static readonly int MaxPayloadLengthNormalAddressing = 7;
        public static readonly int MaxPayloadLengthNonNormalAddressing = 6;

        #endregion

        #region CANDataObject

        public override FrameTypes Type => FrameTypes.ConsecutiveFrame;

        public override TargetAddressTypes TargetAddressType
        {
            get
            {
                return TargetAddressTypes.Physical;
            }
            set
            {

            }

        }

        #endregion

        /// <summary>
        /// Only the low nibble is encoded, because GetData masks it; e.g. 0x12 set here goes out as
        /// 2.
        /// </summary>
        public byte SequenceNumber { get; set; }

        /// <summary>
        /// Stays null after the parameterless constructor until SetData or an assignment sets it;
        /// GetData checks for null, but Length does not.
        /// </summary>
        public byte[] Payload { get; set; }

        public override int Length => Payload.Length;

        public CANConsecutiveFrame()
        {

        }

        public CANConsecutiveFrame(byte sequenceNumber, byte length)
        {
            if (sequenceNumber > 0xF)
            {
                throw new ArgumentException("Sequence number can not be greater than 0xF");
            }
            if (length == 0 || length > MaxPayloadLengthNormalAddressing)
            {
                throw new ArgumentException("length can not be grater than 7");
            }

            SequenceNumber = sequenceNumber;
            Payload = new byte[(int)length];
        }

        public override byte[] GetData()
        {
            if (Payload == null)
            {
                throw new InvalidOperationException("Data is null.");
            }

            byte[] result = new byte[1 + Payload.Length];
            // Sequence number is masked into the low nibble beside the frame type.
            result[0] = (byte)((byte)Type << 4 | (SequenceNumber & 0xF));
            Buffer.BlockCopy(Payload, 0, result, 1, Payload.Length);
            return result;
        }

        public override void SetData(byte[] source)
        {
            if (source.Length < 2 || source.Length > 8)
            {
                throw new ArgumentException("Source must be between 2 and 8 bytes long.");
            }

            SequenceNumber = (byte)(source[0] & 0xF);
            // Unlike the single frame, every byte after the header becomes payload, padding
            // included, so an 8-byte source always yields 7 payload bytes.
            Payload = new byte[source.Length - 1];
            Buffer.BlockCopy(source, 1, Payload, 0, Payload.Length);
        }

        #region IGetPayload

        public override byte[] GetPayload()
        {
            return Payload;
        }
        #endregion
    }

    public class CANFlowControlFrame : CANFrameBase
    {
        #region CANFrame

        public override FrameTypes Type => FrameTypes.FlowControl;

        public override TargetAddressTypes TargetAddressType
        {
            get
            {
                return TargetAddressTypes.Physical;
            }
            set
            {

            }

        }

        #endregion

        public FlowStatus Status { get; private set; }

        public byte BlockSize { get; private set; }

        public byte SeparationTimeMinimum { get; private set; }

        public override int Length => 0;

        public CANFlowControlFrame()
        {
        }

        public CANFlowControlFrame(FlowStatus status, byte blockSize, byte stMin)
        {
            Status = status;
            BlockSize = blockSize;
            SeparationTimeMinimum = stMin;
        }

        #region ICANDataObject

        public override byte[] GetData()
        {
            // Three bytes: the type and status nibbles, then block size and separation time
            // exactly as stored.
            byte[] result = new byte[]{
                (byte)((byte)Type << 4 | (byte)Status & 0xF),
                BlockSize,
                SeparationTimeMinimum};
            return result;
        }

        #endregion

        public override void SetData(byte[] source)
        {
            // Only the first three bytes are read, and any extra bytes up to eight are ignored.
            if (source.Length < 3 || source.Length > 8)
            {
                throw new ArgumentException("Source must be between three bytes long.");
            }

            Status = (FlowStatus)(byte)(source[0] & 0xF);
            BlockSize = source[1];
            SeparationTimeMinimum = source[2];
        }


        #region IGetPayload

        public override byte[] GetPayload()
        {
            // Flow control carries no user data, so this returns null rather than an empty array.
            return null;
        }

        #endregion

        /// <summary>
        /// Maps the separation time byte to a wait value: 0x00 to 0x7F are returned as is (e.g.
        /// 0x14 gives 20), bytes that CalcUtil.IsInRange places within 0xF1 to 0xF9 give 1, and
        /// every other byte gives 127.
        /// </summary>
        public int GetWaitTime()
        {
            if (SeparationTimeMinimum <= 0x7F)
            {
                return SeparationTimeMinimum;
            }
            else if (CalcUtil.IsInRange(SeparationTimeMinimum, 0xF1, 0xF9))
            {
                return 1;
            }
            return 127;

        }
    }

    public class CANMultiFrame : CANFrameBase
    {
        #region CANFrame

        public override FrameTypes Type => FrameTypes.MultiFrame;

        public override TargetAddressTypes TargetAddressType
        {
            get
            {
                return TargetAddressTypes.Physical;
            }
            set
            {

            }

        }

        /// <summary>
        /// Bus, MessageType and the addresses are read from the first frame but written to it and
        /// to each consecutive frame already in the list. Frames added afterwards keep their own
        /// values, so these properties are best set once the list is filled.
        /// </summary>
        public override int Bus
        {
            get => FirstFrame.Bus;
            set
            {
                FirstFrame.Bus = value;
                foreach (CANConsecutiveFrame f in ConsecutiveFrames)
                {
                    f.Bus = value;
                }

            }
        }



        public override MessageTypes MessageType
        { get => FirstFrame.MessageType;

            set
            {
                FirstFrame.MessageType = value;
                foreach (CANConsecutiveFrame f in ConsecutiveFrames)
                {
                    f.MessageType = value;
                }
            }
        }

        public override byte SourceAddress
        {
            get => FirstFrame.SourceAddress;

            set
            {
                FirstFrame.SourceAddress = value;
                foreach (CANConsecutiveFrame f in ConsecutiveFrames)
                {
                    f.SourceAddress = value;
                }
            }
        }

        public override byte TargetAddress
        {
            get => FirstFrame.TargetAddress;

            set
            {
                FirstFrame.TargetAddress = value;
                foreach (CANConsecutiveFrame f in ConsecutiveFrames)
                {
                    f.TargetAddress = value;
                }
            }
        }

        public override byte RemoteAddress
        {
            get => FirstFrame.RemoteAddress; set
            {
                FirstFrame.RemoteAddress = value;
                foreach (CANConsecutiveFrame f in ConsecutiveFrames)
                {
                    f.RemoteAddress = value;
                }
            }
        }
        #endregion

        public CANFirstFrame FirstFrame { get; set; }

        /// <summary>
        /// GetPayload and ToString walk this list in order, so the frames must be appended in
        /// sequence order for the payload to come out right.
        /// </summary>
        public List<CANConsecutiveFrame> ConsecutiveFrames { get; private set; }

        /// <summary>
        /// Complete once the collected payload bytes reach the announced total; e.g. a total of 20
        /// with a 6-byte first frame and two 7-byte consecutive frames gives Length 20, so
        /// complete. Length can exceed the total because the last consecutive frame may carry
        /// padding, and a first frame alone never counts.
        /// </summary>
        public bool IsComplete => FirstFrame != null && ConsecutiveFrames.Count > 0 && FirstFrame.TotalPayloadLength <= Length;

        public override int Length => FirstFrame.Payload.Length + ConsecutiveFrames.Sum(a => a.Payload.Length);

        public bool IsFrameMissing { get; set; }

        public CANMultiFrame(bool normalAddressing)
        {
            ConsecutiveFrames = new List<CANConsecutiveFrame>();
            FirstFrame = new CANFirstFrame(normalAddressing);
        }


        public override byte[] GetData()
        {
            return null;
        }

        public override void SetData(byte[] source)
        {
        }

        #region IGetPayload

        /// <summary>
        /// Concatenates the first frame's payload and then the consecutive payloads in list order;
        /// the result is not cut to TotalPayloadLength, so padding from the last frame remains.
        /// </summary>
        public override byte[] GetPayload()
        {
            List<byte> result = new List<byte>();
            result.AddRange(FirstFrame.GetPayload());
            foreach (CANConsecutiveFrame f in ConsecutiveFrames)
            {
                result.AddRange(f.GetPayload());
            }
            return result.ToArray();
        }

        #endregion

        /// <summary>
        /// One hex line per frame, with the final newline trimmed so the text ends on the last
        /// frame.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(FirstFrame.ToString());
            foreach (CANConsecutiveFrame f in ConsecutiveFrames)
            {
                builder.AppendLine(f.ToString());
            }
            return builder.ToString().TrimEnd(Environment.NewLine.ToCharArray());
        }
    }
}
