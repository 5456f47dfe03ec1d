/*
 * Declares a serializable exception derived from PoolOperationException, so handlers that catch
 * that base type also catch this one; each constructor passes its arguments unchanged to the base.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class FailedToPrepareResourceForReuseException : PoolOperationException
    {
        public FailedToPrepareResourceForReuseException()
        { }

        public FailedToPrepareResourceForReuseException(string message)
            : base(message)
        { }

        public FailedToPrepareResourceForReuseException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Forwards serialized data to PoolOperationException, so that type must provide a matching
        /// constructor.
        /// </summary>
        protected FailedToPrepareResourceForReuseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
