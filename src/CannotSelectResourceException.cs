/*
 * Declares a serializable PoolOperationException subtype whose constructors forward a message, an
 * inner exception or serialization data to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace PoolKit
{
    /// <summary>
    /// The attribute and the protected constructor below together let formatter-based serialization
    /// rebuild instances.
    /// </summary>
    [Serializable]
    public class CannotSelectResourceException : PoolOperationException
    {
        // Constructors
        public CannotSelectResourceException() { }
        public CannotSelectResourceException(string message) : base(message) { }
        public CannotSelectResourceException(string message, Exception inner) : base(message, inner) { }

        // Serialization
        protected CannotSelectResourceException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
