/*
 * Encodes and decodes the UDS IO-control-by-identifier request frame: a service byte, a two-byte
 * data identifier, a control parameter byte, then the control state and the enable mask. GetData
 * builds the frame from the properties, and SetData(byte[]) fills the properties back from a
 * frame. SetData(ISFCommandUDSRequest) copies the fields from the matching command object. To
 * decode, the code must know how long the control state is, and it asks UDSFactory for that length
 * using Implementation and the identifier.
 */
using SmartFrame.Basic.Protocol.UDS.SELDATRO;
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class IOControlByDataIdentifier : UDSServiceBaseRequest, IIOControlByIdentifier
    {
        /// <summary>
        /// Virtual, so a subclass can change which implementation SetData passes to UDSFactory when
        /// it sizes the control state.
        /// </summary>
        protected virtual UDSImplementations Implementation
        {
            get { return UDSImplementations.Generic; }
        }

        public override ServiceIDs ServiceID
        {
            get { return ServiceIDs.IOControlByIdentifer; }
        }

        public DataIdentifier DataIdentifier { get; set; }

        public ushort CustomDataIdentifier { get; set; }

        public IOControlParameter IOControlParameter { get; set; }

        public byte[] ControlState { get; set; }

        public byte[] ControlEnableMaskRecord { get; set; }

        public override byte[] GetData()
        {
            // ControlState and ControlEnableMaskRecord must both be non-null here. An empty array
            // just adds no bytes.
            var data = new byte[4 + ControlState.Length + ControlEnableMaskRecord.Length];

            data[0] = (byte)ServiceID;

            // The identifier is written big-endian, so a value of 0xF190 gives bytes 0xF1 and
            // 0x90. When the identifier is Custom, CustomDataIdentifier is sent in its place.
            if (DataIdentifier != DataIdentifier.Custom)
            {
                data[1] = (byte)((ushort)DataIdentifier >> 8 & 0xFF);
                data[2] = (byte)((ushort)DataIdentifier >> 0 & 0xFF);
            }
            else
            {
                data[1] = (byte)((CustomDataIdentifier >> 8) & 0xFF);
                data[2] = (byte)((CustomDataIdentifier >> 0) & 0xFF);
            }

            data[3] = (byte)IOControlParameter;

            Buffer.BlockCopy(ControlState, 0, data, 4, ControlState.Length);
            Buffer.BlockCopy(ControlEnableMaskRecord, 0, data, 4 + ControlState.Length, ControlEnableMaskRecord.Length);

            return data;
        }

        public override void SetData(byte[] source)
        {
            // This check runs before bytes 1 to 3 are read.
            Helper.CheckSourceData(source, 4, false, ServiceID);

            var dataIdentifier = (ushort)(source[1] << 8 | source[2]);
            // An identifier that is not in the enum is stored as Custom together with its raw
            // value. For a known identifier, CustomDataIdentifier is left unchanged.
            if (Enum.IsDefined(typeof(DataIdentifier), dataIdentifier))
            {
                DataIdentifier = (DataIdentifier)dataIdentifier;
            }
            else
            {
                DataIdentifier = DataIdentifier.Custom;
                CustomDataIdentifier = dataIdentifier;
            }

            IOControlParameter = (IOControlParameter)source[3];

            // Only ShortTermAdjustment has a control state in this decoding. Every other parameter
            // leaves its length at 0.
            var controlStateLength = 0;
            switch (IOControlParameter)
            {
                case IOControlParameter.ShortTermAdjustment:
                    controlStateLength = UDSFactory.GetDataLength(Implementation, DataIdentifier);
                    break;
            }

            if (controlStateLength > 0)
            {
                ControlState = new byte[controlStateLength];
                Buffer.BlockCopy(source, 4, ControlState, 0, (int)controlStateLength);
            }
            else
            {
                ControlState = new byte[0];
            }

            // All bytes after the control state form the enable mask. For example, a 10-byte frame
            // with a looked-up length of 4 gives ControlState from bytes 4 to 7 and a 2-byte mask.
            // If no bytes are left, the mask keeps its previous value.
            var controlEnableMaskRecordLength = source.Length - 4 - controlStateLength;
            if (controlEnableMaskRecordLength > 0)
            {
                ControlEnableMaskRecord = new byte[controlEnableMaskRecordLength];
                Buffer.BlockCopy(source, 4 + (int)controlStateLength, ControlEnableMaskRecord, 0, (int)controlEnableMaskRecordLength);
            }
        }

        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);

            // Only this command type carries IO control fields; any other type leaves them as the
            // base copy set them. The arrays are shared by reference, not copied.
            if (sfRequest is SFCommandUDSRequestIOControlByIdentifier)
            {
                var r = (SFCommandUDSRequestIOControlByIdentifier)sfRequest;

                DataIdentifier = r.DataIdentifier;
                CustomDataIdentifier = r.CustomDataIdentifier;
                IOControlParameter = r.IOControlParameter;
                ControlState = r.ControlState;
                ControlEnableMaskRecord = r.ControlEnableMaskRecord;
            }
        }
    }
}
