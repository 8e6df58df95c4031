/*
 * Wraps an interview message in the base byte buffer. A message is either a 2-byte query holding a
 * question code, or a 10-byte answer that adds an acknowledge code and a 4-byte answer value.
 * Create and Clone are the only ways to get an instance, because both constructors are private.
 * Question, Acknowledge and Answer read and write fixed offsets in the shared base buffer. The
 * Acknowledge and Answer setters first grow DataLength to 10.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SF = SmartFrame.Basic.Protocol.Helper;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Capability query of 2 bytes, or an answer of 10 bytes: question, acknowledge, answer value.
    /// </summary>
    [DebuggerDisplay("0x{Ident.ToString(\"X3\")} - {DataString}")]
    public sealed class InterviewDataItem : SFDataItem
    {
        public const int LENGTH_MIN = 2;
        public const int LENGTH_MAX = 10;

        public const int OFFSET_QUESTION = 0;   // 2 bytes: Type of Interview question
        public const int OFFSET_ACKNOWLEDGE = 2;   // 2 bytes: Type of Interview Acknowledge
        /// <summary>
        /// Bytes 4 and 5 lie between the acknowledge and answer fields, and no property here reads
        /// or writes them.
        /// </summary>
        public const int OFFSET_ANSWER = 6;   // 4 bytes: Type of Interview Answer

        public enum AcknowledgeType : ushort
        {
            Supported = 0x0000,
            NotSupported = 0x0001,
            Unknown = 0x0002,
        }

        public enum QuestionType : ushort
        {
            AppProtocol_Instructions = 0x0001,
            AppProtocol_DataStreams = 0x0002,
        }


        /// <summary>
        /// Any length above 2 counts as an answer, but Acknowledge and Answer require the full 10
        /// bytes.
        /// </summary>
        public bool IsAnswer { get { return DataLength > LENGTH_MIN; } }

        public bool IsAppProtocolQuestion
        {
            get
            {
                return (IsAnswer && (Question == QuestionType.AppProtocol_Instructions || Question == QuestionType.AppProtocol_DataStreams));
            }
        }

        /// <summary>
        /// The base DataLength setter clamps to this value, so an item never holds more than 10
        /// valid bytes.
        /// </summary>
        protected override int MaxDataLength
        {
            get { return InterviewDataItem.LENGTH_MAX; }
        }

        public override string Type
        {
            get { return "Interview"; }
        }

        public QuestionType Question
        {
            get
            {
                return (QuestionType)SF.GetUInt16(Data, OFFSET_QUESTION);
            }
            set
            {
                SF.Set(Data, OFFSET_QUESTION, (ushort)value);
            }
        }

        public AcknowledgeType Acknowledge
        {
            get
            {
                // Items of 3 to 9 bytes count as answers but still report Unknown, because the
                // acknowledge field needs the full length.
                if (DataLength >= LENGTH_MAX)
                    return (AcknowledgeType)SF.GetUInt16(Data, OFFSET_ACKNOWLEDGE);
                return AcknowledgeType.Unknown;
            }
            set
            {
                // Writing acknowledge or answer grows the item to full answer length.
                if (DataLength < LENGTH_MAX) DataLength = LENGTH_MAX;
                SF.Set(Data, OFFSET_ACKNOWLEDGE, (ushort)value);
            }
        }

        public byte[] Answer
        {
            get
            {
                // Returns a fresh 4-byte copy, so changing the returned array does not alter the
                // item.
                if (DataLength < LENGTH_MAX) return null;
                // LENGTH_MIN*2 is the 4-byte answer field at offset 6.
                byte[] d = new byte[LENGTH_MIN * 2];
                System.Buffer.BlockCopy(Data, OFFSET_ANSWER, d, 0, LENGTH_MIN * 2);
                return d;
            }
            set
            {
                if (DataLength < LENGTH_MAX) DataLength = LENGTH_MAX;
                // The value must have at least 4 bytes or BlockCopy throws; any extra bytes are
                // ignored.
                System.Buffer.BlockCopy(value, 0, Data, OFFSET_ANSWER, LENGTH_MIN * 2);
            }
        }

        private string AnswerAsString
        {
            get
            {
                if (DataLength < LENGTH_MAX) return string.Empty;
                // Uses the shared base formats, so with the default format bytes 1, 2, 3, 4 render
                // as 01.02.03.04.
                return String.Format(ByteFormat, Data[OFFSET_ANSWER])
                     + String.Format(FollowByteFormat, Data[OFFSET_ANSWER + 1])
                     + String.Format(FollowByteFormat, Data[OFFSET_ANSWER + 2])
                     + String.Format(FollowByteFormat, Data[OFFSET_ANSWER + 3]);
            }
        }

        public int AppProtocolTypeAsInt
        {
            get
            {
                // -1 means this is not an app-protocol answer.
                if (!IsAppProtocolQuestion || DataLength < LENGTH_MAX) return -1;
                // Reads the 4 answer bytes through a copy made by the Answer getter.
                return SF.GetInt32(Answer, 0);
            }
            set
            {
            }
        }



        public List<byte> Payload
        {
            get
            {
                // Copies the whole buffer, which can be longer than DataLength, and then removes
                // indices 10 and up. A default query has DataLength 2 but an 8-byte buffer, so it
                // yields 8 bytes.
                List<byte> d = new List<byte>(Data);
                for (int i = d.Count - 1; i >= LENGTH_MAX; i--)
                    d.RemoveAt(i);
                return d;
            }
        }

        /// <summary>
        /// Returns null for any other input type, for a list outside 2 to 10 bytes, and whenever
        /// construction throws, because the catch swallows the exception.
        /// </summary>
        public static InterviewDataItem Create(object data = null)
        {
            try
            {
                if (data == null)
                {
                    // The base setter allocates a zeroed 8-byte buffer, so the question code reads
                    // 0 until it is set.
                    return new InterviewDataItem(LENGTH_MIN);
                }
                if (data is InterviewDataItem)
                {
                    return new InterviewDataItem(data as InterviewDataItem);
                }
                else if (data is List<byte>)
                {
                    List<byte> l = data as List<byte>;
                    if (l.Count < LENGTH_MIN || l.Count > LENGTH_MAX) return null;
                    // A list of 2 to 10 bytes is accepted. DataLength is set to 10, but Data then
                    // trims it to the list length.
                    return new InterviewDataItem(LENGTH_MAX) { Data = l.ToArray() };
                }
            }
            catch { }
            return null;
        }

        private InterviewDataItem(int len)
        {
            // Goes through the clamping base setter, which also allocates the buffer.
            DataLength = len;
        }

        private InterviewDataItem(InterviewDataItem inData)
        {
            // The implicit base parameterless constructor runs first and queries the counter
            // frequency; Update then overwrites HostTimeFreq with the source's value.
            this.Update(inData);
        }

        public override string ToString()
        {
            // A query prints "Query", an app-protocol answer prints the acknowledge and the
            // integer answer, and any other answer prints the acknowledge and the answer bytes in
            // hex.
            return string.Format(" Type: {0} Q: {1} {2} [{3}]",
                                    Type,
                                    Question.ToString(),
                                    (IsAnswer ? String.Format("{0} {1}", Acknowledge.ToString(), IsAppProtocolQuestion ? AppProtocolTypeAsInt.ToString() : AnswerAsString) : "Query"),
                                    DataString);
        }

        public override object Clone()
        {
            return new InterviewDataItem(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            // Adds a runtime type check before the base comparison of metadata and valid payload
            // bytes.
            return (obj is InterviewDataItem) && base.Equals(obj);
        }
    }
}
