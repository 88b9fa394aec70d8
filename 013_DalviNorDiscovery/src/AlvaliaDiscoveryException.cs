/*
 * Declares an exception type derived from AlvaliaException that adds no state of its own; each of
 * its four constructors forwards its arguments unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;
using DalviNor.Contracts.Exceptions;

namespace DalviNor.Discovery
{
    public class AlvaliaDiscoveryException : AlvaliaException
    {
        public AlvaliaDiscoveryException()
            : base()
        {

        }

        public AlvaliaDiscoveryException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Deserialization constructor, used by the runtime's serialization machinery to rebuild
        /// the exception from SerializationInfo.
        /// </summary>
        protected AlvaliaDiscoveryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        public AlvaliaDiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
