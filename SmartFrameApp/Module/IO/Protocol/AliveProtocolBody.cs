/*
 * Wraps an AliveDataItem as the body of an Alive protocol message, passing its payload bytes to
 * and from that item and reporting zero for both CRC values. Create accepts an AliveDataItem
 * directly or anything AliveDataItem.Create can convert, and returns null when the input is null,
 * cannot be converted, or throws.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;

namespace SmartFrame.App.Module.IO.Protocol {
    public class AliveProtocolBody : ProtocolBody {

        public override ApplicationProtocolType ApplicationProtocolType {
            get { return ApplicationProtocolType.Alive; }
        }
        public AliveDataItem DataItem { get; private set; }


        public override ushort ReceivedCRC { get => 0; }
        public override ushort CRC { get => 0; }

        public override List<Byte> Payload {
            // With no item yet, an empty list is returned, so Payload.Count in ToString gives 0
            // instead of failing.
            get => DataItem?.Payload ?? new List<byte>();
            set => DataItem = AliveDataItem.Create(value);
        }


        public override string ToString() {
            return string.Format(" PayloadLength: {0} {1}",
                Payload.Count,
                DataItem?.DataString ?? "N/A"
            );
        }


        /// <summary>
        /// Creates a Body with using an AliveDataItem object or an object which can be cast to an AliveDataItem
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        static public AliveProtocolBody Create( object data = null ) {
            try {
                if (null == data)
                    return null;
                AliveDataItem body = data as AliveDataItem;
                if (null == body)
                    body = AliveDataItem.Create(data);
                if (null == body)
                    return null;
                return new AliveProtocolBody { DataItem = body };
            }
            catch {
            }
            return null;
        }


        /// <summary>
        /// The Alive protocol carries no CRC, so the byte list with CRC equals the one without.
        /// </summary>
        public override List<byte> convertToByteListWithCRC() {
            return this.convertToByteListWithoutCRC();
        }
    }
}
