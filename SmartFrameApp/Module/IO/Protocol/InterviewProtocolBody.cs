/*
 * Wraps an interview data item as a protocol body: the payload is read from and written through
 * the item, and CRC values are fixed at zero, so the with-CRC byte list is the plain one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO.Protocol
{
    public class InterviewProtocolBody : ProtocolBody
    {
        public InterviewDataItem DataItem { get; private set; }

        public override ApplicationProtocolType ApplicationProtocolType { get { return ApplicationProtocolType.Interview; } }

        public override UInt16 ReceivedCRC { get { return 0; } }
        public override UInt16 CRC { get { return 0; } }

        /// <summary>
        /// When no item is set, the getter hands out a fresh empty list, so changes to it are not
        /// kept; assigning a payload replaces DataItem with whatever InterviewDataItem.Create
        /// builds from those bytes.
        /// </summary>
        public override List<byte> Payload { get { return DataItem?.Payload ?? new List<byte>(); } 
            set { DataItem = InterviewDataItem.Create(value); }
        }

        public override string ToString()
        {
            return string.Format(" PayloadLength: {0} {1}",
                                 Payload.Count,
                                 DataItem?.DataString ?? "N/A");
        }

        /// <summary>
        /// Null input, a failed conversion and any exception all yield null; an existing
        /// InterviewDataItem is used as is rather than converted.
        /// </summary>
        public static InterviewProtocolBody Create(object data = null)
        {
            try
            {
                if (data == null) return null;
                var item = data as InterviewDataItem;
                if (item == null) item = InterviewDataItem.Create(data);
                if (item == null) return null;
                return new InterviewProtocolBody { DataItem = item };
            }
            catch { }

            return null;
        }

        public override List<byte> convertToByteListWithCRC()
        {
            return convertToByteListWithoutCRC();
        }
    }
}
