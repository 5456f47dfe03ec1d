/*
 * The tests show this when a substitution would bring in a resource already in the collection, for
 * example a repair that returns a pooled resource.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class ReplacingResourceProducesDuplicateException : PoolOperationException
    {
        public ReplacingResourceProducesDuplicateException()
        { }

        public ReplacingResourceProducesDuplicateException(string message)
            : base(message)
        { }

        public ReplacingResourceProducesDuplicateException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt.
        /// </summary>
        protected ReplacingResourceProducesDuplicateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
