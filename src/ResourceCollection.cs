/*
 * Tracks which pooled resources are available and which are lent out, using hash sets of Pooled
 * wrappers guarded by one lock object. A resource moves from the available set to the given-away
 * set in TryTake and back again in AcceptBack. AcceptSubstitution moves a different resource in
 * instead, and TryEvict drops an available one. RegisterResourceAsTaken and Forget add or remove
 * given-away entries that never passed through the available set. ItemCountUp and ItemCountDown
 * tell subscribers when the available set grows or shrinks; each lookup wraps the resource in a
 * new Pooled and relies on Pooled's equality to match the stored entry.
 */
namespace PoolKit
{
    using System;
    using System.Collections.Generic;

    internal class ResourceCollection<TResource> : IResourceCollection<TResource>
        where TResource : class
    {
        /// <summary>
        /// Holds the resources available to TryTake; Count reports the size of this set.
        /// </summary>
        private readonly HashSet<Pooled<TResource>> _pooledResources = new HashSet<Pooled<TResource>>();
        /// <summary>
        /// Holds resources lent out or registered as taken and not yet returned; AcceptBack and
        /// AcceptSubstitution require the resource to be in this set.
        /// </summary>
        private readonly HashSet<Pooled<TResource>> _resourcesGivenAway = new HashSet<Pooled<TResource>>();
        private readonly object _stateChangeCriticalSection = new object();
        /// <summary>
        /// Holds return reservations made by ReserveRightToReturnResource; each can be made once
        /// while the resource is out and is cleared by AcceptBack or AcceptSubstitution.
        /// </summary>
        private readonly HashSet<Pooled<TResource>> _resourcesIntendedToBeReturned = new HashSet<Pooled<TResource>>();
        /// <summary>
        /// Picks which available resource TryTake hands out.
        /// </summary>
        private readonly ResourceSelectionStrategy<TResource> _resourceSelectionStrategy;

        /// <summary>
        /// Supplies a FirstElementSelectionStrategy when no selection strategy is given.
        /// </summary>
        public ResourceCollection(IEnumerable<TResource> resourcesToPool)
            : this(resourcesToPool, new FirstElementSelectionStrategy<TResource>())
        {
        }

        public ResourceCollection(IEnumerable<TResource> resourcesToPool, ResourceSelectionStrategy<TResource> resourceSelectionStrategy)
        {
            if (resourcesToPool == null)
            {
                throw new ArgumentNullException("resourcesToPool");
            }

            if (resourceSelectionStrategy == null)
            {
                throw new ArgumentNullException("resourceSelectionStrategy");
            }

            _resourceSelectionStrategy = resourceSelectionStrategy;

            // count tallies every element seen, so a smaller set size afterwards means the input
            // held a duplicate. For example, with the input [a, b, a] count reaches 3 while the
            // set holds 2, and the constructor throws ArgumentException.
            int count = 0;
            foreach (var resourceToPool in resourcesToPool)
            {
                if (resourceToPool == null)
                {
                    throw new ArgumentException(Resources.NoNullsAllowedInResourceCollection, "resourcesToPool");
                }

                var pooledResourceWrapper = new Pooled<TResource>(resourceToPool);
                _pooledResources.Add(pooledResourceWrapper);
                count++;
            }

            if (_pooledResources.Count < count)
            {
                throw new ArgumentException(Resources.CollectionCanContainNoResourceTwice, "resourcesToPool");
            }
        }

        public bool TryTake(out TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                if (_pooledResources.Count > 0)
                {
                    // The strategy chooses from the available set. The chosen wrapper is added to
                    // the given-away set before it is removed from the available one, and
                    // ItemCountDown is raised while the lock is still held.
                    Pooled<TResource> resourceSelectedToGiveAway = _resourceSelectionStrategy.Select(_pooledResources);

                    _resourcesGivenAway.Add(resourceSelectedToGiveAway);
                    _pooledResources.Remove(resourceSelectedToGiveAway);
                    resource = resourceSelectedToGiveAway.Resource;
                    NotifyInterestedPartiesOfItemRemoval();
                    return true;
                }
            }

            // This is reached only when nothing is available: the out parameter is null and no
            // event is raised.
            resource = null;
            return false;
        }

        public void Add(TResource newResource)
        {
            // The wrapper is built outside the lock; only the duplicate check and the insertion
            // need the lock.
            var pooledResource = new Pooled<TResource>(newResource);

            lock (_stateChangeCriticalSection)
            {
                // Rejects a resource that is currently lent out or already available, throwing
                // CannotAddResourceException without changing either set.
                ThrowIfResourceIsDuplicateOrGivenAway(pooledResource);
                _pooledResources.Add(pooledResource);
            }

            // ItemCountUp is raised after the lock is released.
            NotifyInterestedPartiesOfItemArrival();
        }

        private void ThrowIfResourceIsDuplicateOrGivenAway(Pooled<TResource> resourceToPool)
        {
            if (_resourcesGivenAway.Contains(resourceToPool))
            {
                throw new CannotAddResourceException(Resources.CannotAddResourceGivenAway.FormatWith(resourceToPool));
            }

            if (_pooledResources.Contains(resourceToPool))
            {
                throw new CannotAddResourceException(Resources.CannotAddAnAlreadyPooledResource.FormatWith(resourceToPool));
            }
        }

        /// <summary>
        /// Marks a resource as out without it ever having been available, so a later AcceptBack
        /// moves it into the available set. Like Add, it throws CannotAddResourceException when the
        /// resource is already out or available.
        /// </summary>
        public void RegisterResourceAsTaken(TResource resource)
        {
            var pooledResource = new Pooled<TResource>(resource);

            lock (_stateChangeCriticalSection)
            {
                ThrowIfResourceIsDuplicateOrGivenAway(pooledResource);
                _resourcesGivenAway.Add(pooledResource);
            }
        }

        public void Forget(TResource resource)
        {
            var pooledResource = new Pooled<TResource>(resource);

            lock (_stateChangeCriticalSection)
            {
                // Only a resource in the given-away set can be forgotten; otherwise
                // CannotForgetResourceException is thrown and nothing changes.
                if (!_resourcesGivenAway.Contains(pooledResource))
                {
                    throw new CannotForgetResourceException(Resources.CannotForgetResource);
                }

                _resourcesGivenAway.Remove(pooledResource);
            }
        }

        public bool TryEvict(TResource resourceToEvict)
        {
            // This flag is set only on a successful removal, so the finally block raises
            // ItemCountDown once, after the lock is released, and not for the false returns.
            bool notifyObservers = false;
            try
            {
                lock (_stateChangeCriticalSection)
                {
                    // A lent-out resource is never evicted, and an unknown one is simply reported
                    // as not removed.
                    if (_resourcesGivenAway.Contains(new Pooled<TResource>(resourceToEvict)))
                    {
                        return false;
                    }
                    else if (!_pooledResources.Contains(new Pooled<TResource>(resourceToEvict)))
                    {
                        return false;
                    }
                    else
                    {
                        _pooledResources.Remove(new Pooled<TResource>(resourceToEvict));
                        notifyObservers = true;
                        return true;
                    }
                }
            }
            finally
            {
                // if sucessfully removed, notify observers
                if (notifyObservers)
                {
                    NotifyInterestedPartiesOfItemRemoval();
                }
            }
        }

        public void ReserveRightToReturnResource(TResource resource)
        {
            var pooledResource = new Pooled<TResource>(resource);
            lock (_stateChangeCriticalSection)
            {
                // A second reservation for the same resource, or one for a resource that is not
                // currently out, throws InvalidOperationException and leaves the reservations
                // unchanged.
                if (_resourcesIntendedToBeReturned.Contains(pooledResource))
                {
                    throw new InvalidOperationException(Resources.DuplicateReturnReservation.FormatWith(pooledResource.ToString()));
                }

                if (HasNotBeenGivenAway(pooledResource))
                {
                    throw new InvalidOperationException(Resources.CannotReserveRightToReturnNonOutOfPoolResource.FormatWith(pooledResource.ToString()));
                }

                _resourcesIntendedToBeReturned.Add(pooledResource);
            }
        }

        public int Count
        {
            get
            {
                // Counts only available resources; lent-out ones are not included.
                return _pooledResources.Count;
            }
        }

        /// <summary>
        /// Backing field for ItemCountUp, which is raised by Add, AcceptBack and
        /// AcceptSubstitution.
        /// </summary>
        private EventHandler itemCountUp;
        public event EventHandler ItemCountUp
        {
            add
            {
                // Subscribes without a lock: the combined delegate is stored only if the field
                // still holds the value that was read. If another thread changed the field in
                // between, CompareExchange returns that newer value and the loop retries with it.
                EventHandler found = itemCountUp;
                EventHandler original;
                do
                {
                    original = found;
                    EventHandler desired = (EventHandler)Delegate.Combine(original, value);
                    found = System.Threading.Interlocked.CompareExchange(ref itemCountUp, desired, original);
                }
                while (found != original);
            }
            remove
            {
                EventHandler found = itemCountUp;
                EventHandler original;
                do
                {
                    original = found;
                    EventHandler desired = (EventHandler)Delegate.Remove(original, value);
                    found = System.Threading.Interlocked.CompareExchange(ref itemCountUp, desired, original);
                }
                while (found != original);
            }
        }

        /// <summary>
        /// Backing field for ItemCountDown, which is raised by TryTake and by a successful
        /// TryEvict.
        /// </summary>
        private EventHandler itemCountDown;
        public event EventHandler ItemCountDown
        {
            add
            {
                // Uses the same compare-and-swap retry loop as the ItemCountUp accessors.
                EventHandler found = itemCountDown;
                EventHandler original;
                do
                {
                    original = found;
                    EventHandler desired = (EventHandler)Delegate.Combine(original, value);
                    found = System.Threading.Interlocked.CompareExchange(ref itemCountDown, desired, original);
                }
                while (found != original);
            }
            remove
            {
                EventHandler found = itemCountDown;
                EventHandler original;
                do
                {
                    original = found;
                    EventHandler desired = (EventHandler)Delegate.Remove(original, value);
                    found = System.Threading.Interlocked.CompareExchange(ref itemCountDown, desired, original);
                }
                while (found != original);
            }
        }

        private void NotifyInterestedPartiesOfItemArrival()
        {
            RaiseEventInThreadSafeWay(itemCountUp);
        }

        /// <summary>
        /// Invokes the given handler synchronously with this collection as sender and
        /// EventArgs.Empty, and skips a null handler, which means there are no subscribers.
        /// </summary>
        private void RaiseEventInThreadSafeWay(EventHandler eventHandler)
        {
            // copy value onto stack so it cannot change between null check and invoke
            EventHandler eventHandlerCopyOnStack = System.Threading.Interlocked.CompareExchange(ref eventHandler, null, null);

            // check if any event handler is even registered
            if (eventHandlerCopyOnStack != null)
            {
                // Invoke the event with sender etc.
                eventHandlerCopyOnStack(this, EventArgs.Empty);
            }
        }

        private void NotifyInterestedPartiesOfItemRemoval()
        {
            RaiseEventInThreadSafeWay(itemCountDown);
        }

        /// <summary>
        /// Shared by ReserveRightToReturnResource and ThrowIfResourceHasNotBeenGivenAway.
        /// </summary>
        private bool HasNotBeenGivenAway(Pooled<TResource> resourceToPool)
        {
            return !_resourcesGivenAway.Contains(resourceToPool);
        }

        public void AcceptBack(TResource resource)
        {
            var pooledResource = new Pooled<TResource>(resource);

            lock (_stateChangeCriticalSection)
            {
                // The reservation is removed before the given-away check, so it is dropped even
                // when that check throws. The resource then moves from the given-away set to the
                // available set, and a second AcceptBack for it throws
                // CannotAcceptResourceException because it is no longer out.
                _resourcesIntendedToBeReturned.Remove(pooledResource);
                ThrowIfResourceHasNotBeenGivenAway(pooledResource);
                _pooledResources.Add(pooledResource);
                _resourcesGivenAway.Remove(pooledResource);
            }

            NotifyInterestedPartiesOfItemArrival();
        }

        private void ThrowIfResourceHasNotBeenGivenAway(Pooled<TResource> resourceToPool)
        {
            if (HasNotBeenGivenAway(resourceToPool))
            {
                throw new CannotAcceptResourceException(Resources.CannotAcceptResourceThatIsNotAwayInternalFailure);
            }
        }

        /// <summary>
        /// Swaps a lent-out resource for another one. The old resource leaves the given-away set
        /// without returning to the pool and the substitute becomes available, so the available
        /// count rises by one.
        /// </summary>
        public void AcceptSubstitution(TResource resourceBeingSubstituted, TResource substitution)
        {
            if (resourceBeingSubstituted == null)
            {
                throw new ArgumentNullException("resourceBeingSubstituted");
            }

            if (substitution == null)
            {
                throw new ArgumentNullException("substitution");
            }

            var pooledResourceBeingSubstituted = new Pooled<TResource>(resourceBeingSubstituted);
            var pooledSubstitutingResource = new Pooled<TResource>(substitution);

            lock (_stateChangeCriticalSection)
            {
                ThrowIfResourceHasNotBeenGivenAway(pooledResourceBeingSubstituted);
                _resourcesIntendedToBeReturned.Remove(pooledResourceBeingSubstituted);
                // A substitute that is already available throws
                // ReplacingResourceProducesDuplicateException. At that point the old resource's
                // reservation has already been removed, but both sets are unchanged.
                if (_pooledResources.Contains(pooledSubstitutingResource))
                {
                    throw new ReplacingResourceProducesDuplicateException(Resources.SubstitutionsProducingDuplicatesIsProhibited);
                }
                _resourcesGivenAway.Remove(pooledResourceBeingSubstituted);
                _pooledResources.Add(pooledSubstitutingResource);
            }

            // Raised after the lock is released, as in AcceptBack.
            NotifyInterestedPartiesOfItemArrival();
        }
    }
}
