/*
 * Wraps another pool so that lending does not fail for lack of resources. When the wrapped pool's
 * TryLend comes back empty, a new resource is made with the creation strategy and handed out
 * directly. Resources made this way are remembered in a set. When they come back through
 * AcceptBack or AcceptBackBroken, they are removed from that set and not passed to the wrapped
 * pool, while anything else is forwarded. Every operation runs under one lock, all but Dispose
 * first check the disposal cookie, and Dispose marks the cookie and disposes the wrapped pool.
 */
namespace PoolKit
{
    using System;
    using System.Collections.Generic;
    using PoolKit.Extensions;
    using PoolKit.Strategies.Creation;

    internal class PoolToleratingStarvation<TResource> : Pool<TResource>
        where TResource : class
    {
        private readonly Pool<TResource> _poolWrapped;
        private readonly ResourceCreationStrategy<TResource> _resourceCreationStrategy;
        /// <summary>
        /// Holds resources created by this wrapper that are currently out; membership here decides
        /// whether a returned resource is dropped or forwarded to the wrapped pool.
        /// </summary>
        private readonly HashSet<Pooled<TResource>> _resourcesProducedAndGivenAway = new HashSet<Pooled<TResource>>();

        private readonly object _stateChangeCriticalSection = new object();
        /// <summary>
        /// Dispose marks this cookie, and the other members call ThrowIfDisposed on it before doing
        /// anything else.
        /// </summary>
        private readonly DisposableCookie _disposableCookie = new DisposableCookie(Resources.PoolDisposed);

        public PoolToleratingStarvation(Pool<TResource> poolToWrap, ResourceCreationStrategy<TResource> resourceCreationStrategy)
        {
            if (poolToWrap == null)
            {
                throw new ArgumentNullException("poolToWrap");
            }

            if (resourceCreationStrategy == null)
            {
                throw new ArgumentNullException("resourceCreationStrategy");
            }

            _poolWrapped = poolToWrap;
            // The strategy is kept in the form returned by ToThreadSafe.
            _resourceCreationStrategy = resourceCreationStrategy.ToThreadSafe();
        }

        public override TResource Lend()
        {
            lock (_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();

                TResource resource;
                // TryLend in this class either fills the resource and returns true or throws; the
                // checks here turn a false result or a null resource into
                // InvalidOperationException.
                if (!TryLend(out resource))
                {
                    throw new InvalidOperationException(Resources.AlwaysReadyPoolFailedToLendResource);
                }

                if (resource == null)
                {
                    throw new InvalidOperationException(Resources.AlwaysReadyPoolFailedToLendResource);
                }

                return resource;
            }
        }

        public override TResource GiveUp()
        {
            lock (_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                // Delegates to the wrapped pool under the lock; resources created by this wrapper
                // are not involved.
                return _poolWrapped.GiveUp();
            }
        }

        internal override bool TryLend(out TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();

                // The wrapped pool is tried first, and a resource is created only when it has
                // nothing to lend.
                if (_poolWrapped.TryLend(out resource))
                {
                    return true;
                }
                
                // FailedToConstructResourceException is handled below, thus rethrown here
                try
                {
                    // Create runs while the lock is held, so creations made through this wrapper
                    // do not overlap each other.
                    TResource createdResource = _resourceCreationStrategy.Create();
                    if (createdResource == null)
                    {
                        // A null from the strategy is reported as
                        // FailedToConstructResourceException instead of being lent out.
                        throw new FailedToConstructResourceException(Resources.FailedToCreateResourceDueToStrategyReturningNull.FormatWith(_resourceCreationStrategy.ToString(), createdResource));
                    }

                    var pooled = new Pooled<TResource>(createdResource);
                    // This thread already holds the lock, and Monitor locks are reentrant, so this
                    // does not block.
                    lock (_stateChangeCriticalSection)
                    {
                        // Add returns false when an equal resource is still out from an earlier
                        // creation, which is reported as the strategy producing duplicates.
                        if (!_resourcesProducedAndGivenAway.Add(pooled))
                        {
                            throw new FailedToConstructResourceException(Resources.FailedToCreateResourceDueToStrategyCreatingDuplicates.FormatWith(_resourceCreationStrategy.ToString(), createdResource));
                        }
                    }

                    resource = createdResource;
                }
                catch (FailedToConstructResourceException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // StackOverflowException and OutOfMemoryException propagate unchanged; any
                    // other exception from the strategy is wrapped in
                    // FailedToConstructResourceException with the original as its inner exception.
                    if (e.IsNotWrappable())
                    {
                        throw;
                    }

                    throw new FailedToConstructResourceException(Resources.FailedToCreateResourceDueToStrategyThrowing.FormatWith(_resourceCreationStrategy.ToString(), e.Message), e);
                }


                return true;
            }
        }
        public override void AcceptBack(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();

                if (resource == null)
                {
                    throw new ArgumentNullException("resource");
                }

                var pooled = new Pooled<TResource>(resource);
                // Removing from the set both detects a resource created here and forgets it, so
                // that resource is never handed to the wrapped pool; any other resource is
                // forwarded.
                if (_resourcesProducedAndGivenAway.Remove(pooled))
                {
                    return;
                }

                _poolWrapped.AcceptBack(resource);
                return;
            }
        }

        public override void AcceptBackBroken(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();

                if (resource == null)
                {
                    throw new ArgumentNullException("resource");
                }

                var pooled = new Pooled<TResource>(resource);
                // Uses the same routing as AcceptBack: a created resource is just forgotten and
                // never reaches the wrapped pool's broken-resource handling.
                if (_resourcesProducedAndGivenAway.Remove(pooled))
                {
                    return;
                }

                _poolWrapped.AcceptBackBroken(resource);
                return;
            }
        }

        public override void Dispose()
        {
            lock (_stateChangeCriticalSection)
            {
                // Repeated calls return here without disposing the wrapped pool again.
                if (_disposableCookie.IsDisposed)
                {
                    return;
                }

                _disposableCookie.MarkAsDisposed();
                _poolWrapped.Dispose();
            }
        }
    }
}
