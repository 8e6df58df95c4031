using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x31 - RoutineControl.
    /// </summary>
    /// <remarks>
    /// This service is used by the client to execute a defined sequence
    /// of steps and obtain any relevant results.
    /// </remarks>
    public class RoutineControl : UDSServiceBaseRequest
            , IRoutineControl
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>
        /// The service ID.
        /// </value>
        public override ServiceIDs ServiceID
        {
            get { return ServiceIDs.RoutineControl; }
        }

        /// <summary>
        /// Gets or sets the type of the routine control.
        /// </summary>
        /// <value>
        /// The type of the routine control.
        /// </value>
        public RoutineControlTypes RoutineControlType { get; set; }

        /// <summary>
        /// Gets or sets the routine identifier.
        /// </summary>
        /// <value>
        /// The routine identifier.
        /// </value>
        public RoutineIdentifiers RoutineIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the routine control option record.
        /// </summary>
        /// <value>
        /// The routine control option record.
        /// </value>
        public byte[] RoutineControlOptionRecord { get; set; }

        /// <summary>
        /// Gets or sets the custom routine identifier.
        /// </summary>
        /// <value>
        /// The custom routine identifier.
        /// </value>
        public UInt16 CustomRoutineIdentifier { get; set; }

        /// <summary>
        /// Creates the payload of the request and returns it.
        /// </summary>
        /// <returns>
        /// The request payload.
        /// </returns>
        public override byte[] GetData()
        {
            // Layout: SID, sub-function, a two-byte big-endian routine identifier, then the
            // optional option record; e.g. identifier 0xFF00 is written as FF 00.
            byte[] payload = new byte[4 + (RoutineControlOptionRecord == null ? 0 : RoutineControlOptionRecord.Length)];

            payload[0] = (byte)ServiceID;
            // The sub-function byte carries the suppress-positive-response flag alongside the
            // control type.
            payload[1] = Helper.MaskWithSuppression((byte)RoutineControlType, this.SuppressPositiveResponse);
            // Custom marks an identifier that is not in the enum; the actual wire value then comes
            // from CustomRoutineIdentifier.
            if (RoutineIdentifier != RoutineIdentifiers.Custom)
            {
                payload[2] = (byte)((UInt16)RoutineIdentifier >> 8);
                payload[3] = (byte)((UInt16)RoutineIdentifier & 0xff);
            }
            else
            {
                payload[2] = (byte)(CustomRoutineIdentifier >> 8);
                payload[3] = (byte)(CustomRoutineIdentifier & 0xff);
            }

            if (RoutineControlOptionRecord != null)
            {
                Buffer.BlockCopy(RoutineControlOptionRecord, 0, payload, 4, RoutineControlOptionRecord.Length);
            }
            return payload;
        }

        /// <summary>
        /// Sets the data of the request message from a UDS request message payload.
        /// </summary>
        /// <param name="source">The request message payload.</param>
        public override void SetData(byte[] source)
        {
            // At least four bytes are required: SID, sub-function and the two identifier bytes.
            Helper.CheckSourceData(source, 4, false, this.ServiceID);

            SuppressPositiveResponse = Helper.IsSuppressionBitSet(source[1]);
            // The suppression bit is stripped before the control type is cast, so the control type
            // never includes the flag.
            RoutineControlType = (RoutineControlTypes)Helper.GetValueWithoutSuppressionBit(source[1]);

            var val = (UInt16)((source[2] << 8) | source[3]);
            // Unknown identifiers are kept as Custom plus their raw value, so GetData writes back
            // the same two bytes.
            if (Enum.IsDefined(typeof(RoutineIdentifiers), val))
            {
                RoutineIdentifier = (RoutineIdentifiers)val;
            }
            else
            {
                RoutineIdentifier = RoutineIdentifiers.Custom;
                CustomRoutineIdentifier = val;
            }

            // A four-byte request leaves any previous option record in place.
            if (source.Length > 4)
            {
                int len = source.Length - 4;
                RoutineControlOptionRecord = new byte[len];
                Buffer.BlockCopy(source, 4, RoutineControlOptionRecord, 0, len);
            }
        }

        /// <summary>
        /// Sets the data to send to the server from a SmartFrame command.
        /// </summary>
        /// <param name="sfRequest">The request from SmartFrame.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);
            var rc = sfRequest as SFCommandUDSRequestRoutineControl;

            if (rc != null)
            {
                RoutineControlType = rc.ControlType;
                RoutineIdentifier = rc.Identifier;
                RoutineControlOptionRecord = rc.OptionRecord;
                // CustomRoutineIdentifier is copied only for Custom; otherwise it keeps its
                // previous value and GetData ignores it.
                if (RoutineIdentifier == RoutineIdentifiers.Custom)
                {
                    CustomRoutineIdentifier = rc.CustomRoutineIdentifer;
                }
            }
        }

        /// <summary>
        /// Provides the string representation of this instance.
        /// </summary>
        /// <returns>
        /// The string representation of this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} SPRMIB:{1} - {2} {3}"
                , this.ServiceID, this.SuppressPositiveResponse, this.RoutineControlType, this.RoutineIdentifier);
        }
    }
}
