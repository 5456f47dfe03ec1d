/*
 * The tests show the static starving pool throwing this when creation fails. Its message names the
 * strategy and then the bad result or the exception's message.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class FailedToConstructResourceException : PoolOperationException
    {
        public FailedToConstructResourceException()
        { }

        public FailedToConstructResourceException(string message)
            : base(message)
        { }

        public FailedToConstructResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt.
        /// </summary>
        protected FailedToConstructResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
