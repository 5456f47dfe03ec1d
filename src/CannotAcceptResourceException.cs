/*
 * The tests show this exception when a resource handed back is refused: a second return, a
 * resource never lent, or one already given up.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class CannotAcceptResourceException : PoolOperationException
    {
        public CannotAcceptResourceException()
        { }

        public CannotAcceptResourceException(string message)
            : base(message)
        { }

        public CannotAcceptResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt; it passes its
        /// arguments to the base.
        /// </summary>
        protected CannotAcceptResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
