/*
 * Declares a serializable exception that derives straight from Exception rather than from
 * PoolOperationException, with the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class CannotGiveUpResourceException : Exception
    {
        public CannotGiveUpResourceException()
        { }

        public CannotGiveUpResourceException(string message)
            : base(message)
        { }

        public CannotGiveUpResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Being protected, only serialization and subclasses can call it; stored state goes to the
        /// Exception base.
        /// </summary>
        protected CannotGiveUpResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
