/*
 * A PoolOperationException subtype that adds no members of its own. Callers can catch it on its
 * own or through the base type.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class CannotForgetResourceException : PoolOperationException
    {
        public CannotForgetResourceException()
        { }

        public CannotForgetResourceException(string message)
            : base(message)
        { }

        public CannotForgetResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt; it passes its
        /// arguments to the base.
        /// </summary>
        protected CannotForgetResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
