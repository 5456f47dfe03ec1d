namespace PoolKit.Extensions
{
    using System;

    internal static class ExceptionExtensions
    {
        /// <summary>
        /// Determines whether an exception is not allowed to wrap
        /// </summary>
        /// <remarks>
        /// StackOverflows and OutOfMemory-exceptions are considered as not wrappable since the stackoverflow might be caused by a very deep level of wrapped exceptions and an OutOfMemoryException might not be able to build a new exception with enough information to be helpful and the risk of further exceptions being thrown is very high as .NET may be unstable afterwards. Ad these two exceptions cannot be constructed with an inner exception they become not wrappable by default.
        /// </remarks>
        public static bool IsNotWrappable(this Exception exception)
        {
            // A null exception counts as wrappable, so callers still wrap it and do not rethrow it
            // as it is.
            if (exception == null)
            {
                return false;
            }

            return false || (exception is StackOverflowException) || (exception is OutOfMemoryException);
        }
    }
}
