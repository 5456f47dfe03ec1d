/*
 * Declares a serializable exception type that derives directly from Exception and offers the usual
 * parameterless, message, and message-plus-inner constructors.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class CannotAddResourceException : Exception
    {
        public CannotAddResourceException()
        { }

        public CannotAddResourceException(string message)
            : base(message)
        { }

        public CannotAddResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Rebuilds the exception from serialized data, letting the Exception base restore its
        /// state.
        /// </summary>
        protected CannotAddResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
