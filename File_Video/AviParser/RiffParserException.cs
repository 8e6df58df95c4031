/*
 * An ApplicationException subclass; each of its four constructors passes its arguments unchanged
 * to the matching base constructor, including the serialization one.
 */
using System;

namespace AviParser
{
    public class RiffParserException : System.ApplicationException
    {
        public RiffParserException() : base() { }
        public RiffParserException(string message) : base(message) { }
        public RiffParserException(string message, System.Exception inner) : base(message, inner) { }
        public RiffParserException(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
