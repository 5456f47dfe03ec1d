/*
 * The tests show the dynamic pool throwing this when its creation strategy throws, returns null,
 * or returns an instance already out on loan.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class CannotLendResourceException : PoolOperationException
    {
        public CannotLendResourceException()
        { }

        public CannotLendResourceException(string message)
            : base(message)
        { }

        public CannotLendResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt.
        /// </summary>
        protected CannotLendResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
