/*
 * Holds a one-way disposed flag for its owner and throws ObjectDisposedException with the message
 * it was built with. The message must not be null.
 */
using System;

namespace PoolKit
{
    internal class DisposableCookie
    {
        private readonly string _objectDisposedErrorMessage;
        private bool _disposed;

        public DisposableCookie(string objectDisposedErrorMessage)
        {
            if(objectDisposedErrorMessage == null) throw new ArgumentNullException("objectDisposedErrorMessage");
            _objectDisposedErrorMessage = objectDisposedErrorMessage;
        }

        public void ThrowIfDisposed()
        {
            if(_disposed) throw new ObjectDisposedException(_objectDisposedErrorMessage);
        }

        /// <summary>
        /// There is no reset, so once marked, every later ThrowIfDisposed throws.
        /// </summary>
        public void MarkAsDisposed()
        {
            _disposed = true;
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }
    }
}
