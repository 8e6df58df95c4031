/*
 * Encodes and decodes the positive reply to an IO control request: a service byte, a two-byte data
 * identifier, a control parameter byte, then the control state. The reply has no enable mask, so
 * every byte after the fourth belongs to the control state.
 */
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class IOControlByIdentifierPositiveResponse : UDSServiceBaseResponse, IIOControlByIdentifierPositiveResponse
    {
        public override ServiceIDs ServiceID
        {
            get { return ServiceIDs.IOControlByIdentifierPositiveResponse; }
        }

        public DataIdentifier DataIdentifier { get; set; }

        public ushort CustomDataIdentifier { get; set; }

        public IOControlParameter IOControlParameter { get; set; }

        public byte[] ControlState { get; set; }

        public override byte[] GetData()
        {
            // A null ControlState is encoded as empty.
            var controlState = ControlState ?? new byte[0];
            var data = new byte[4 + controlState.Length];

            data[0] = (byte)ServiceID;
            // The identifier is written big-endian. When it is Custom, CustomDataIdentifier is
            // sent instead of the enum value.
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

            Buffer.BlockCopy(controlState, 0, data, 4, controlState.Length);

            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 4, false, ServiceID);

            var dataIdentifier = (ushort)(source[1] << 8 | source[2]);
            // Unknown identifiers become Custom with their raw value, and known ones leave
            // CustomDataIdentifier as it was.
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

            // A 6-byte frame gives a 2-byte ControlState. A bare 4-byte frame leaves ControlState
            // as it was; if that is null, GetData treats it as empty.
            var controlStateLenth = source.Length - 4;
            if (controlStateLenth > 0)
            {
                ControlState = new byte[(int)controlStateLenth];
                Buffer.BlockCopy(source, 4, ControlState, 0, (int)controlStateLenth);
            }
        }
    }
}
