/*
 * A command to read data identifiers, kept in two lists: known enum identifiers and raw ushort
 * ones. Both lists start empty and have private setters, so callers add to them instead of
 * replacing them.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestReadDataByIdentifier : SFCommandUDSRequestBase, ISFCommandUDSRequest
    {
        public List<DataIdentifier> DataIdentifier { get; private set; }

        public List<ushort> CustomDataIdentifier { get; private set; }

        public SFCommandUDSRequestReadDataByIdentifier()
            : base()
        {
            DataIdentifier = new List<DataIdentifier>();
            CustomDataIdentifier = new List<ushort>();
        }

        public override string ToString()
        {
            return "Read Data by Identifier";
        }
    }
}
