/*
 * Wraps a port-46 data message made of a PortDataProtocolHeader and a PortDataProtocolBody_046,
 * and builds it from raw bytes, from a PortDataItem, or from an existing header and body. Parsing
 * reads the header first and rejects any port other than 46. It then parses the body starting at
 * the header's length, using the header's major version and body byte order. GetSectionMessages
 * later splits a parsed message into one message per section and request kind, each with a header
 * derived from this one.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Basic.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using static SmartFrame.Basic.SMSInterfaceUtils;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Protocol for dataExchange between Server and Client
    /// </summary>
    public class PortDataProtocolMessage_046 : ProtocolMessage
    {
        /// <summary>
        /// Casts the stored base header, so this returns null when the header is not a
        /// PortDataProtocolHeader; callers reading Header.PortID or Header.MajorVersion rely on the
        /// message having been built by Create.
        /// </summary>
        public new PortDataProtocolHeader Header
        {
            get { return base.Header as PortDataProtocolHeader; }
            set { base.Header = value; }
        }

        /// <summary>
        /// Same cast pattern as Header: null when the stored body is not a
        /// PortDataProtocolBody_046.
        /// </summary>
        public new PortDataProtocolBody_046 Body
        {
            get { return base.Body as PortDataProtocolBody_046; }
            set { base.Body = value; }
        }

        #region Static

        public static PortDataProtocolMessage_046 Create(ProtocolHeader header, IProtocolBody body)
        {
            try
            {
                // Both parts must have the port-46 types, otherwise null is returned, so messages
                // built here never give null from the typed Header and Body properties.
                if (header is PortDataProtocolHeader && body is PortDataProtocolBody_046)
                    return new PortDataProtocolMessage_046(header, body);
            }
            catch { }
            return null;
        }

        public static PortDataProtocolMessage_046 Create(object data = null)
        {
            try
            {
                if (data == null) //dummy message
                {
                    return new PortDataProtocolMessage_046();
                }
                else if (data is SmartFrame.Basic.PortDataItem) //PortDataItem
                {
                    // Unwraps the item and recurses with its payload, which then takes the
                    // byte-parsing branch, or the dummy branch if the payload is null.
                    return Create((data as SmartFrame.Basic.PortDataItem).Data);
                }
                else //create instance from bytelist or bytearray
                {
                    //init header
                    var header = PortDataProtocolHeader.Create(data);
                    if (header == null)
                        return null;

                    //sanity check: port 46
                    if (header.PortID != 46)
                        return null;

                    //init body
                    IProtocolBody body = null;
                    // The body begins right after the header, so the parsed header length is
                    // passed as the start offset; a data type other than List<byte> or byte[]
                    // leaves body null and the method returns null.
                    if (data is List<byte>)
                        body = PortDataProtocolBody_046.Create(header.MajorVersion, header.BodyBigEndian, new Tuple<List<byte>, int>(data as List<byte>, header.HeaderLength));
                    else if (data is byte[])
                        body = PortDataProtocolBody_046.Create(header.MajorVersion, header.BodyBigEndian, new Tuple<byte[], int>(data as byte[], header.HeaderLength));
                    if (body == null)
                        return null;

                    //Result
                    return new PortDataProtocolMessage_046(header, body);
                }
            }
            catch { }
            return null;
        }
        #endregion

        private PortDataProtocolMessage_046(ProtocolHeader header, IProtocolBody body)
            : base(header, body)
        {
        }

        /// <summary>
        /// Dummy-Message
        /// </summary>
        private PortDataProtocolMessage_046()
        {
        }

        public List<PortDataProtocolMessage_046> GetSectionMessages()
        {
            var sectionInstructionList = new Dictionary<int, List<InstructionBody>>();
            foreach (var instruction in this.Body.Instructions)
            {
                //section-key is combination of request-type and section
                int key = 0;
                // Get-style requests are moved into a separate key range by adding 0x10000, so a
                // get and a set for the same section land in different messages; for example a
                // GetReply in section 3 gets key 0x10003 while a ConfigItem in section 3 gets key
                // 3. Keys stay distinct only while Section is below 0x10000.
                switch (instruction.Request)
                {
                    case RequestTypes.Param_Get_Parameter:
                    case RequestTypes.GetReply:
                        {
                            key += 0x10000;
                            break;
                        }
                    case RequestTypes.Param_Set_Parameter:
                    case RequestTypes.ConfigItem:
                        {
                            break;
                        }
                    default:
                        {
                            // Instructions of any other request type get no key and are left out
                            // of the split messages.
                            continue;
                        }
                }
                key += instruction.Section;

                //add instruction
                if (!sectionInstructionList.ContainsKey(key))
                    sectionInstructionList[key] = new List<InstructionBody>();
                sectionInstructionList[key].Add(instruction);
            }

            //no sections
            var sectionMessageList = new List<PortDataProtocolMessage_046>();
            // With zero or one group the message itself is returned unchanged, still holding any
            // instructions the switch skipped.
            if (1 >= sectionInstructionList.Count)
            {
                sectionMessageList.Add(this);
                return sectionMessageList;
            }

            //create current messages
            foreach (var key in sectionInstructionList.Keys)
            {
                // Each group gets a new body with this message's version and byte order, and a new
                // header built from the current header and that body.
                var newbody = (PortDataProtocolBody_046)PortDataProtocolBody_046.Create(this.Header.MajorVersion, this.Header.BodyBigEndian, sectionInstructionList[key]);
                var newheader = (PortDataProtocolHeader)PortDataProtocolHeader.Create(this.Header, newbody);

                //add new message
                sectionMessageList.Add(new PortDataProtocolMessage_046(newheader, newbody));
            }
            return sectionMessageList;
        }

    }
}
