/*
 * Exception type with the four standard constructors, each passing its arguments straight to
 * System.Exception, so callers can catch the whole family through one type.
 */
using System;
using System.Runtime.Serialization;

namespace DalviNor.Contracts.Exceptions
{
    /// <summary>
    /// Base of the exceptions that the framework's services throw.
    /// </summary>
    public class AlvaliaException : Exception
    {
        public AlvaliaException()
        {
        }

        public AlvaliaException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor, which lets derived exception types restore their state.
        /// </summary>
        protected AlvaliaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public AlvaliaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
