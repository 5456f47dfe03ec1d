/*
 * Base type of the other exceptions in this document, so catching it covers each of them.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class PoolOperationException : Exception
    {
        public PoolOperationException()
        { }

        public PoolOperationException(string message)
            : base(message)
        { }

        public PoolOperationException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor; the derived types chain their own serialization constructors
        /// to it.
        /// </summary>
        protected PoolOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
