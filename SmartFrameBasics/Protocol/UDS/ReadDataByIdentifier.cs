/*
 * Builds and parses the request of the UDS Read Data By Identifier service: one service-ID byte
 * followed by big-endian two-byte identifiers. Identifiers that match the enum are kept in one
 * list and any other value in a separate numeric list. GetData writes the enum list first and then
 * the numeric list, so parsing and rebuilding a request can reorder its identifiers. A request can
 * also be filled from a command object.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Implementation of Read Data By Identifier service.
    /// </summary>
    public class ReadDataByIdentifier : UDSServiceBaseRequest, IReadDataByIdentifier
    {
        public override ServiceIDs ServiceID => ServiceIDs.ReadDataByIdentifier;

        public List<DataIdentifier> DataIdentifier { get; set; }
        public List<UInt16> CustomDataIdentifier { get; set; }

        public ReadDataByIdentifier() : base()
        {
            DataIdentifier = new List<DataIdentifier>();
            CustomDataIdentifier = new List<ushort>();
        }

        public override byte[] GetData()
        {
            // One service byte plus two bytes per identifier; for example, two enum and one custom
            // identifier give 1 + 4 + 2 = 7 bytes.
            var res = new byte[1 + 2 * DataIdentifier.Count + 2 * CustomDataIdentifier.Count];

            res[0] = (byte)ServiceID;

            for (int i = 0; i < DataIdentifier.Count; i++)
            {
                res[1 + i * 2] = (byte)(((UInt16)DataIdentifier[i]) >> 8);
                res[1 + i * 2 + 1] = (byte)(((UInt16)DataIdentifier[i]) & 0xff);
            }

            // Custom identifiers are written directly after the last enum identifier.
            int customOffset = 1 + 2 * DataIdentifier.Count;
            for (int i = 0; i < CustomDataIdentifier.Count; i++)
            {
                res[customOffset + i * 2] = (byte)(CustomDataIdentifier[i] >> 8);
                res[customOffset + i * 2 + 1] = (byte)(CustomDataIdentifier[i] & 0xff);
            }

            return res;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 3, false, ServiceID);

            // A trailing odd byte is ignored; for example, a 6-byte source yields (6 - 1) / 2 = 2
            // identifiers.
            int numberOfIdentifiers = (source.Length - 1) / 2;
            for (int i = 0; i < numberOfIdentifiers; i++)
            {
                var index = i * 2 + 1;
                UInt16 identifier = (UInt16)(source[index] << 8 | source[index + 1]);

                // Parsed identifiers are appended to the existing lists, which are not cleared
                // first.
                if(Enum.IsDefined(typeof(DataIdentifier), identifier))
                    DataIdentifier.Add((DataIdentifier)identifier);
                else
                    CustomDataIdentifier.Add(identifier);
            }
        }

        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);

            if (sfRequest is SFCommandUDSRequestReadDataByIdentifier req)
            {
                // Both lists become the request's own list objects, so later changes to either
                // object show in the other.
                DataIdentifier = req.DataIdentifier;
                CustomDataIdentifier = req.CustomDataIdentifier;
            }
        }

        public override string ToString()
        {
            // The count covers only the enum identifiers, not the custom ones.
            return $"SID: 0x{ServiceID:X} SPRMIB:{SuppressPositiveResponse} - ID count: {DataIdentifier.Count}";
        }
    }
}
