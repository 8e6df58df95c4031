using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Positive response for 0x31 - RoutineControl.
    /// </summary>
    /// <seealso cref="IRoutineControlPositiveResponse" />
    public class RoutineControlPositiveResponse : UDSServiceBaseResponse
            , IRoutineControlPositiveResponse
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>
        /// The service ID.
        /// </value>
        public override ServiceIDs ServiceID
        {
            get { return ServiceIDs.RoutineControlPositiveResponse; }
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
        /// Gets or sets the custom routine identifier.
        /// </summary>
        /// <value>
        /// The custom routine identifier.
        /// </value>
        public UInt16 CustomRoutineIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the routine information.
        /// </summary>
        /// <value>
        /// The routine information.
        /// </value>
        public byte RoutineInfo { get; set; }

        /// <summary>
        /// Gets or sets the routine status record.
        /// </summary>
        /// <value>
        /// The routine status record.
        /// </value>
        public byte[] RoutineStatusRecord { get; set; }

        /// <summary>
        /// Creates the payload of the request and returns it.
        /// </summary>
        /// <returns>
        /// The request payload.
        /// </returns>
        public override byte[] GetData()
        {
            // The response adds a routineInfo byte at offset 4 before the status record, so it
            // always has at least five bytes.
            byte[] payload = new byte[5 + (RoutineStatusRecord == null ? 0 : RoutineStatusRecord.Length)];

            payload[0] = (byte)ServiceID;
            // No suppression bit is applied, since a positive response is never suppressed.
            payload[1] = (byte)RoutineControlType;

            if (RoutineIdentifier != RoutineIdentifiers.Custom)
            {
                payload[2] = (byte)(((UInt16)RoutineIdentifier) >> 8);
                payload[3] = (byte)(((UInt16)RoutineIdentifier) & 0xff);
            }
            else
            {
                payload[2] = (byte)(CustomRoutineIdentifier >> 8);
                payload[3] = (byte)(CustomRoutineIdentifier & 0xff);
            }
            payload[4] = RoutineInfo;

            if (RoutineStatusRecord != null)
            {
                Buffer.BlockCopy(RoutineStatusRecord, 0, payload, 5, RoutineStatusRecord.Length);
            }

            return payload;
        }

        /// <summary>
        /// Sets the data of the request message from a UDS request message payload.
        /// </summary>
        /// <param name="source">The request message payload.</param>
        public override void SetData(byte[] source)
        {
            // Only four bytes are required although GetData writes five; a four-byte response
            // leaves RoutineInfo at its previous value.
            Helper.CheckSourceData(source, 4, false, this.ServiceID);

            // Unlike the request, the raw byte is cast with no suppression-bit masking.
            RoutineControlType = (RoutineControlTypes)source[1];

            var val = (UInt16)((source[2] << 8) | source[3]);
            if (Enum.IsDefined(typeof(RoutineIdentifiers), val))
            {
                RoutineIdentifier = (RoutineIdentifiers)val;
            }
            else
            {
                RoutineIdentifier = RoutineIdentifiers.Custom;
                CustomRoutineIdentifier = val;
            }

            if (source.Length > 4)
            {
                RoutineInfo = source[4];
            }

            // The status record starts after routineInfo, at offset 5.
            if (source.Length > 5)
            {
                int len = source.Length - 5;
                RoutineStatusRecord = new byte[len];
                Buffer.BlockCopy(source, 5, RoutineStatusRecord, 0, len);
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
            return string.Format("SID: 0x{0:X} - {1} {2}", this.ServiceID, this.RoutineControlType, this.RoutineInfo);
        }
    }
}
