/*
 * A fixed-size pool: it lends resources directly from a resource collection and sends returned
 * ones through an acceptor, which prepares or repairs them before reuse. Every public operation
 * takes the same lock and checks for disposal first. A returned resource must first reserve its
 * right to return with the collection; a refusal there surfaces as CannotAcceptResourceException.
 * Disposal, whether explicit or from the finalizer, disposes the acceptor only once.
 */
using System;

namespace PoolKit
{
    internal class StaticPool<TResource> : Pool<TResource> where TResource : class
    {
        private readonly IResourceCollection<TResource> _resourceCollection;
        private readonly object _stateChangeCriticalSection = new object();
        private readonly IAcceptor<TResource> _acceptor;
        private bool _disposed;

        internal StaticPool(IResourceCollection<TResource> resourceCollection, IAcceptor<TResource> acceptor)
        {
            if (resourceCollection == null) { throw new ArgumentNullException("resourceCollection"); }
            if (acceptor == null) { throw new ArgumentNullException("acceptor"); }

            _resourceCollection = resourceCollection;
            _acceptor = acceptor;
        }

        public override TResource Lend()
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                
                TResource resource;
                // The lock is re-entrant for the same thread, so calling TryLend while holding it
                // does not deadlock.
                if (!TryLend(out resource))
                {
                    throw new CannotLendResourceException(Resources.PoolExhausted);
                }

                return resource;
            }
        }

        public override bool TryLend(out TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();

                // Returns false when the collection has nothing free, for example when every
                // resource is lent out.
                return _resourceCollection.TryTake(out resource);
            }
        }

        public override void AcceptBack(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                // The reservation comes first, so a resource the collection rejects never reaches
                // the acceptor.
                ReserveRightToReturnResource(resource);

                _acceptor.Accept(resource);
            }
        }

        public override void AcceptBackBroken(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                ReserveRightToReturnResource(resource);
                
                _acceptor.AcceptBroken(resource);
            }
        }

        private void ReserveRightToReturnResource(TResource resource)
        {
            if (resource == null) { throw new ArgumentNullException("resource"); }

            try
            {
                _resourceCollection.ReserveRightToReturnResource(resource);
            }
            catch (InvalidOperationException invalidOperation)
            {
                // Keeps the collection's message but raises the pool's own exception type.
                throw new CannotAcceptResourceException(invalidOperation.Message);
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) { throw new ObjectDisposedException(Resources.PoolDisposed); }
        }

        ~StaticPool()
        {
            Dispose(calledFromFinalizer: true);
        }

        private void Dispose(bool calledFromFinalizer)
        {
            lock (_stateChangeCriticalSection)
            {
                if (_disposed) { return; }
                
                // Disposing the acceptor waits for its pending work, and this lock stays held
                // meanwhile, which blocks other pool calls.
                _acceptor.Dispose();
                _disposed = true;
            }
        }

        public override void Dispose()
        {
            Dispose(calledFromFinalizer: false);
            // Stops the finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
