/*
 * An exception for an invalid IO message field. Each of its four constructors passes its arguments
 * unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace RenraRa.AllaBex.RWxCommon.Exceptions
{
    public class InvalidIOMessageFieldException : Exception
    {
        public InvalidIOMessageFieldException()
        {
        }

        public InvalidIOMessageFieldException(string message) : base(message)
        {
        }

        public InvalidIOMessageFieldException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidIOMessageFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
