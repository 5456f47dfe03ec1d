/*
 * The tests show this thrown by the repair-and-prepare command when the repair strategy does not
 * support repairs.
 */
using System;

using System.Runtime.Serialization;

namespace PoolKit
{
    [Serializable]
    public class FailedToRepairResourceException : PoolOperationException
    {
        public FailedToRepairResourceException()
        { }

        public FailedToRepairResourceException(string message)
            : base(message)
        { }

        public FailedToRepairResourceException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Serialization constructor, used when a serialized instance is rebuilt; it passes its
        /// arguments to the base.
        /// </summary>
        protected FailedToRepairResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
