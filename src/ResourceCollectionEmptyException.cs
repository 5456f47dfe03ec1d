/*
 * A PoolOperationException subtype that adds no members, only the four standard exception
 * constructors.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class ResourceCollectionEmptyException : PoolOperationException
    {
        public ResourceCollectionEmptyException()
        { }

        public ResourceCollectionEmptyException(string message)
            : base(message)
        { }

        public ResourceCollectionEmptyException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt; it passes its
        /// arguments to the base.
        /// </summary>
        protected ResourceCollectionEmptyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
