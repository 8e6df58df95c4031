/*
 * Converts between diagnostic service payloads and DoCAN CAN frames under one configurable
 * addressing scheme. On send, CreateFrame puts a payload into one single frame or into a first
 * frame plus numbered consecutive frames and copies the addresses, and GetCANIdent derives the CAN
 * identifier from the mapping list or from the addresses. On receive, HandleFrameData runs
 * ParseData, which reads the frame type and addresses and raises TriggerFlowControl for first
 * frames. It then runs HandleMultiFrame, which collects consecutive frames per bus and identifier
 * in a shared dictionary and reports sequence problems through Warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.Protocol.DoCAN
{
    public class DoCANController : IDisposable
    {
        /// <summary>
        /// Identifier table used on send by Normal and Extended addressing. On receive every scheme
        /// but NormalFixed needs a match, and matching uses only the identifier's low 16 bits.
        /// </summary>
        public List<CANIdentMapping> CANIdentMapping
        { get; set; }

        public DoCANAddressingTypes AddressingType
        { get; set; }

        /// <summary>
        /// True for the two schemes whose data has no address byte; Extended and Mixed put one
        /// before the protocol control byte, so ParseData and CreateFrame use different offsets and
        /// size limits for them.
        /// </summary>
        public bool IsNormalAddressing
        {
            get
            {
                return AddressingType == DoCANAddressingTypes.Normal || AddressingType == DoCANAddressingTypes.NormalFixed;
            }
        }

        #region Public methods

        public ICANFrame CreateFrame(UDS.IUDSService service)
        {
            // The bound check runs before anything else because all three addresses are cast to
            // byte below.
            if (service.SourceAddress > Helper.FunctionalTargetAddress || service.TargetAddress > Helper.FunctionalTargetAddress
                || service.RemoteAddress > Helper.FunctionalTargetAddress)
            {
                throw new System.ArgumentException("Source-, Target- and Remote Address can't be greater than 255.");
            }
            
            ICANFrame frame = null;
            frame = CreateFrame(service.GetData());  // payload length is checked by createFrame
            // Functional requests must fit in one single frame; a longer payload has already
            // become a multi frame and is rejected here.
            if (service.TargetAddressType == TargetAddressTypes.Functional)
            {
                if (!(frame is CANSingleFrame))
                {
                    throw new DoCANFrameException("Service data too long for functional addressing.");
                }
            }

            frame.MessageType = service.MessageType;
            frame.SourceAddress = (byte) service.SourceAddress;
            frame.TargetAddress = (byte) service.TargetAddress;
            frame.TargetAddressType = service.TargetAddressType;
            // For functional frames the service's target address is replaced by the functional
            // address, whatever value the service held.
            if (frame.TargetAddressType == TargetAddressTypes.Functional)
            {
                frame.TargetAddress = (byte) Helper.FunctionalTargetAddress;
            }
            frame.RemoteAddress = (byte) service.RemoteAddress;
            frame.Bus = service.Bus;
            return frame;
        }

        private ICANFrame CreateFrame(byte[] payload)
        {
            // Picks a single frame when the payload fits the single-frame limit of the current
            // scheme; otherwise a multi frame whose first frame takes the first chunk and whose
            // consecutive frames take the rest in order.
            if (payload.Length > Helper.MaxPayloadLengthMultiFrame)
            {
                throw new DoCANFrameException("Payload can't be longer than 4095 bytes.");
            }

            if (payload.Length <= (IsNormalAddressing ? CANSingleFrame.MaxPayloadLengthNormalAddressing : CANSingleFrame.MaxPayloadLengthNonNormalAddresing))
            {
                return new CANSingleFrame(payload);
            }
            else
            {
                CANMultiFrame frame = new CANMultiFrame(IsNormalAddressing);
                frame.FirstFrame.TotalPayloadLength = (UInt16) payload.Length;
                int firstFramePayloadLength = IsNormalAddressing ? CANFirstFrame.PayloadLengthNormalAddressing : CANFirstFrame.PayloadLengthNonNormalAdressing;
                int dataBytesPerConsecutiveFrame = IsNormalAddressing ? CANConsecutiveFrame.MaxPayloadLengthNormalAddressing : CANConsecutiveFrame.MaxPayloadLengthNonNormalAddressing;
                Buffer.BlockCopy(payload, 0, frame.FirstFrame.Payload, 0, firstFramePayloadLength);
                // With F bytes in the first frame and C per consecutive frame (C above 3), a
                // payload of F+2C+3 gives 3 frames of C, C and 3 bytes; a payload of F+2C also
                // gives a count of 3, but the third remainder is 0, so the loop breaks and leaves
                // 2 full frames.
                int numberOfConsecutiveFrames = (payload.Length - firstFramePayloadLength) / dataBytesPerConsecutiveFrame + 1;
                for (int i = 1; i <= numberOfConsecutiveFrames; i++)
                {
                    byte frameDataBytes = (i == numberOfConsecutiveFrames) ? (byte) ((payload.Length-firstFramePayloadLength) % dataBytesPerConsecutiveFrame) : (byte) dataBytesPerConsecutiveFrame;
                    if (frameDataBytes == 0)
                    {
                        break;
                    }
                    // Sequence numbers start at 1 and wrap to 0 after Helper.MaxSequenceNumber;
                    // the source offset skips the first-frame bytes plus i-1 full consecutive
                    // frames.
                    var cf = new CANConsecutiveFrame((byte) (i % (Helper.MaxSequenceNumber + 1)), frameDataBytes);
                    Buffer.BlockCopy(payload, firstFramePayloadLength + (i-1) * dataBytesPerConsecutiveFrame, cf.Payload, 0, frameDataBytes);
                    frame.ConsecutiveFrames.Add(cf);
                }
                return frame;
            }
        }

        // return the parsed frame
        // or null if invalid data was received
        public ICANFrame ParseData(uint canIdent, int bus, byte[] data)
        {
            // Returns null for an unknown frame type or for an identifier the addressing scheme
            // rejects; null data throws instead.
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            // The upper nibble of the protocol control byte is the frame type; with non-normal
            // addressing that byte follows the address byte. An empty array throws here.
            FrameTypes type = (FrameTypes)(data[IsNormalAddressing ? 0 : 1] >> 4);

            ICANFrame frame = null;

            // The frame type alone picks the class; addresses are filled in by
            // InterpreteReceivedCANIdent and contents by SetData afterwards.
            switch (type)
            {
                case FrameTypes.SingleFrame:
                    frame = new CANSingleFrame();
                    break;
                case FrameTypes.FirstFrame:
                    frame = new CANFirstFrame(IsNormalAddressing);
                    break;
                case FrameTypes.ConsecutiveFrame:
                    frame = new CANConsecutiveFrame();
                    break;
                case FrameTypes.FlowControl:
                    frame = new CANFlowControlFrame();
                    break;
                default:
                    return null;
            }

            if (InterpreteReceivedCANIdent(frame, canIdent, data) == false)
            {
                return null;
            }
            frame.Bus = bus;

            if (frame.Type == FrameTypes.FirstFrame)
            {
                // Handlers run before SetData, so they see the frame's addresses, message type and
                // bus but not its parsed contents.
                TriggerFlowControl?.Invoke(this, frame as CANFirstFrame);
            }

            // SetData always gets data starting at the protocol control byte, so the address byte
            // that InterpreteReceivedCANIdent read as data[0] is removed for Extended and Mixed.
            if (!IsNormalAddressing)
            {
                // throw away the first byte (address extension)
                byte[] tmp = new byte[data.Length - 1];
                Buffer.BlockCopy(data, 1, tmp, 0, tmp.Length);
                data = tmp;
            }
            frame.SetData(data);

            return frame;
        }

        // return reassembled MultiFrame
        // or incremet
        // or null if invalid data was received
        public ICANFrame HandleMultiFrame(uint canIdent, int bus, ICANFrame frame)
        {
            if (frame == null)  // happens if invalid or incomplete data was provided
            {
                return null;
            }

            // One reassembly slot per bus and identifier keeps sequences from different senders
            // apart; a null slot means no sequence is in progress.
            var key = new Tuple<int, uint>(bus, canIdent);
            if (!MultiFramesInProgess.ContainsKey(key))
            {
                MultiFramesInProgess[key] = null;
            }

            // discard previous multi frame if new single frame arrives
            if ((frame is CANSingleFrame) && (MultiFramesInProgess[key] != null))
            {
                // this check is needed because many applications are programmed to just send SF responses or Normal FF responses (and FF without Flow Controls)
                // requests without sending FF, without waiting for Flow Control
                if (!MultiFramesInProgess[key].IsFrameMissing)
                {
                    // if applications are adapted to follow the standard, this warning might be removed
                    RaiseWarning("Previous frame sequence was not completed. Previous sequence is ignored.");
                }

                // The warning is skipped when the old sequence was already flagged with a missing
                // frame; clearing the slot lets the single frame stand alone, and it is returned
                // unchanged.
                MultiFramesInProgess[key] = null;
                // continue normally - handle only this SingleFrame
            }

            if (frame is CANFirstFrame)
            {
                if (MultiFramesInProgess[key] != null)
                {
                    // this check is needed because many applications are programmed to just send SF responses or Normal FF responses (and FF without Flow Controls)
                    // requests without sending FF, without waiting for Flow Control
                    if (!MultiFramesInProgess[key].IsFrameMissing)
                    {
                        // if applications are adapted to follow the standard, this warning might be removed
                        RaiseWarning("Previous frame sequence was not completed. Previous sequence is ignored. Starting new sequecne.");
                    }

                    MultiFramesInProgess[key] = null;
                    // continue normally - handle FirstFrame as begin of new MultiFrame
                }

                // A first frame always opens a fresh multi frame in its slot, and the caller gets
                // back that incomplete multi frame, not the first frame itself.
                MultiFramesInProgess[key] = new CANMultiFrame(IsNormalAddressing);

                MultiFramesInProgess[key].FirstFrame = frame as CANFirstFrame;
                frame = MultiFramesInProgess[key];
            }
            else if (frame is CANConsecutiveFrame)
            {
                // A consecutive frame with no open sequence is dropped with a warning and a null
                // result.
                if (MultiFramesInProgess[key] == null)
                {
                    RaiseWarning("Consecutive frame without prior first frame received.");
                    return null;
                }
                var cframe = frame as CANConsecutiveFrame;
                // At most one of the two checks can fire per frame, because prevFrame is null
                // exactly when the list is empty; either check only warns and flags, and the frame
                // is still appended.
                if ((MultiFramesInProgess[key].ConsecutiveFrames.Count == 0) && (cframe.SequenceNumber != 1))
                {
                    // error. first consecutive frame must have sequence number 1.
                    RaiseWarning($"Wrong sequence number received. Expected: {1}, received: {cframe.SequenceNumber}. All corresponding frames are ignored.\nBus: {frame.Bus} SourceAddress {frame.SourceAddress}");
                    MultiFramesInProgess[key].IsFrameMissing = true;
                }

                var prevFrame = MultiFramesInProgess[key].ConsecutiveFrames.LastOrDefault();
                // Continuity wraps modulo Helper.MaxSequenceNumber+1: after 3 the next number must
                // be 4, and after Helper.MaxSequenceNumber it must be 0.
                if (prevFrame != null && (prevFrame.SequenceNumber + 1) % (Helper.MaxSequenceNumber + 1) != cframe.SequenceNumber)
                {
                    RaiseWarning($"Wrong sequence number received. Expected: {prevFrame.SequenceNumber + 1}, received: {cframe.SequenceNumber}. All corresponding frames are ignored.\nBus: {frame.Bus} SourceAddress {frame.TargetAddress}");
                    MultiFramesInProgess[key].IsFrameMissing = true;
                }
                MultiFramesInProgess[key].ConsecutiveFrames.Add(frame as CANConsecutiveFrame);

                // The multi frame is returned after every consecutive frame, complete or not; once
                // complete its slot is cleared, so a later consecutive frame is rejected until a
                // new first frame arrives.
                frame = MultiFramesInProgess[key];

                if (MultiFramesInProgess[key].IsComplete)
                {
                    MultiFramesInProgess[key] = null;
                }
            }

            // Single and flow-control frames come back as they arrived.
            return frame;
        }

        // handles multiframe
        public ICANFrame HandleFrameData(uint canIdent, int bus, byte[] data)
        {
            // A null from ParseData passes through HandleMultiFrame and comes back as null.
            ICANFrame frame = ParseData(canIdent, bus, data);

            return HandleMultiFrame(canIdent, bus, frame);
        }

        public UInt32 GetCANIdent(ICANFrame frame)
        {
            // Stays 0 for an addressing type that none of the cases handles.
            UInt32 ident = 0;
            // Only functional addressing selects the first byte value in each fixed layout below;
            // physical frames get the other one.
            bool isRequest = (frame.TargetAddressType == TargetAddressTypes.Functional);

            switch (AddressingType)
            {
                case DoCANAddressingTypes.Normal:
                    if (CANIdentMapping == null)
                    {
                        throw new System.InvalidOperationException("CANIdent mapping is not set.");
                    }
                    // Normal addressing needs an entry matching the message type and both
                    // addresses, because the identifier is the only thing that carries them.
                    var mapping2 = CANIdentMapping.FirstOrDefault(a => a.MessageType == frame.MessageType
                                                    && a.SourceAddress == frame.SourceAddress
                                                    && a.TargetAddress == frame.TargetAddress);
                    if (mapping2 == null)
                    {
                        throw new System.InvalidOperationException("No matching CAN Identifier defined.");
                    }

                    ident = mapping2.CANIdent;
                    break;
                case DoCANAddressingTypes.NormalFixed:
                    // Example: a physical frame with target 0x10 and source 0xF1 gives 0x18000000
                    // | 0xDA0000 | 0x1000 | 0xF1 = 0x18DA10F1.
                    ident = (0x18000000 | (((isRequest) ? (UInt32) 0xDB : (UInt32) 0xDA) << 16))
                                        | ((UInt32) frame.TargetAddress << 8)
                                        | (UInt32) frame.SourceAddress;
                    break;
                case DoCANAddressingTypes.Extended:

                    if (CANIdentMapping == null)
                    {
                        throw new System.InvalidOperationException("CANIdent mapping is not set.");
                    }
                    // Extended matches on message type and source only; the target travels in the
                    // first data byte, where InterpreteReceivedCANIdent reads it back.
                    var mapping = CANIdentMapping.FirstOrDefault(a => a.MessageType == frame.MessageType
                                                    && a.SourceAddress == frame.SourceAddress);
                    if (mapping == null)
                    {
                        throw new System.InvalidOperationException("No matching CAN Identifier defined.");
                    }

                    ident = mapping.CANIdent;
                    break;
                case DoCANAddressingTypes.Mixed:
                    // Same layout as NormalFixed, with 0xCE for functional and 0xCD for physical
                    // frames, so the example above becomes 0x18CD10F1.
                    ident = (0x18000000 | (((isRequest) ? (UInt32) 0xCE : (UInt32) 0xCD) << 16))
                        | ((UInt32) frame.TargetAddress << 8)
                        | (UInt32) frame.SourceAddress;
                    break;
            }

            return ident;
        }

        // returns false, when the received identifier doesn't match to the mapping
        public bool InterpreteReceivedCANIdent(ICANFrame frame, uint canIdent, byte[] data)
        {
            if (frame == null || data == null)
            {
                throw new ArgumentNullException();
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("data must have at least 1 element");
            }

            // The cast keeps the low 16 bits, so an identifier such as 0x18DA10F1 is looked up as
            // 0x10F1.
            ushort can11bit = (UInt16) (canIdent);
            CANIdentMapping mapping = CANIdentMapping?.FirstOrDefault(a => a.CANIdent == can11bit);
            if (mapping == null && AddressingType != DoCANAddressingTypes.NormalFixed)
            {
                return false;
            }

            // An identifier without a mapping entry is rejected before any addressing scheme is
            // applied, except NormalFixed, which takes both addresses from the identifier.
            switch (AddressingType)
            {
                case DoCANAddressingTypes.Normal:
                    frame.SourceAddress = mapping.SourceAddress;
                    frame.TargetAddress = mapping.TargetAddress;
                    break;
                case DoCANAddressingTypes.NormalFixed:
                    // In the fixed 29-bit layout the receiver's address is bits 8-15 and the
                    // sender's bits 0-7; received frames take them from those positions.
                    frame.SourceAddress = (Byte) ((canIdent >> 0) & 0xFF);
                    frame.TargetAddress = (Byte) ((canIdent >> 8) & 0xFF);
                    break;
                case DoCANAddressingTypes.Extended:
                    frame.SourceAddress = mapping.SourceAddress;
                    // With Extended addressing the first data byte is the target address.
                    frame.TargetAddress = data[0];
                    break;
                case DoCANAddressingTypes.Mixed:
                    // Identifiers up to 2048 take both addresses from the mapping, larger ones
                    // from the identifier bytes; even then a mapping entry matching the low 16
                    // bits must exist, or the check above has already returned false.
                    if (canIdent <= 2048)
                    {
                        frame.SourceAddress = mapping.SourceAddress;
                        frame.TargetAddress = mapping.TargetAddress;
                    }
                    else
                    {
                        frame.SourceAddress = (Byte) ((canIdent >> 0) & 0xFF);
                        frame.TargetAddress = (Byte) ((canIdent >> 8) & 0xFF);
                    }
                    // With Mixed addressing the first data byte is the address extension, kept as
                    // RemoteAddress.
                    frame.RemoteAddress = data[0];
                    break;
                default:
                    return false;
            }

            frame.MessageType = MessageTypes.Diagnostics;
            // Every accepted frame is marked as diagnostics, and it is functional exactly when its
            // target equals Helper.FunctionalTargetAddress.
            frame.TargetAddressType = (frame.TargetAddress == Helper.FunctionalTargetAddress) ? TargetAddressTypes.Functional : TargetAddressTypes.Physical;

            return true;
        }

        #endregion

        #region Public Events
        /// <summary>
        /// Raised by ParseData for each accepted first frame, with that frame as the argument.
        /// </summary>
        public event EventHandler<CANFirstFrame> TriggerFlowControl;
        #endregion

        #region Events

        // error for recevied data problems
        public event EventHandler<string> Error;

        // warning for all other issues
        public event EventHandler<string> Warning;

        #endregion

        #region Privates

        void RaiseError(string message)
        {
            Error?.Invoke(this, message);
        }

        /// <summary>
        /// Warnings come from HandleMultiFrame for abandoned sequences, consecutive frames with no
        /// open sequence, and wrong sequence numbers.
        /// </summary>
        void RaiseWarning(string message)
        {
            Warning?.Invoke(this, message);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Clears the assigned mapping list object itself, so any other holder of that list sees it
        /// emptied, and drops all sequences in progress.
        /// </summary>
        public void Dispose()
        {
            CANIdentMapping?.Clear();
            MultiFramesInProgess.Clear();
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Holds at most one partly assembled multi frame for each bus and identifier pair.
        /// </summary>
        private Dictionary<Tuple<int, uint>, CANMultiFrame> MultiFramesInProgess { get; set; } = new Dictionary<Tuple<int, uint>, CANMultiFrame>();
        #endregion
    }
}
