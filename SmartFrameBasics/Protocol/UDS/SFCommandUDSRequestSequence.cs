/*
 * A command holding a list of other commands in Sequence. The list starts empty and cannot be
 * replaced. ToString shows the count, for example "Request Sequence [3]" for three entries.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestSequence : SFCommandUDSRequestBase
    {
        public List<ISFCommandUDSRequest> Sequence { get; private set; }

        public SFCommandUDSRequestSequence() : base()
        {
            Sequence = new List<ISFCommandUDSRequest>();
        }

        public override string ToString()
        {
            return string.Format("Request Sequence [{0}]", Sequence.Count);
        }
    }
}
