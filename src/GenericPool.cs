using System;
using PoolKit.Strategies.Repairing;
using PoolKit.Strategies.ReusePreparation;

namespace PoolKit
{
    /// <summary>
    /// A generic implementation of a resource pool.
    /// </summary>
    /// <typeparam name="TResource">The type that this resource pool is able to pool.</typeparam>
    internal class GenericPool<TResource> : MutablePool<TResource> where TResource : class
    {
        private readonly IResourceCollection<TResource> _resourceCollection;
        private readonly ICommandProcessor _commandProcessor;
        private readonly ReusePreparationStrategy<TResource> _reusePreparationStrategy;
        private readonly RepairStrategy<TResource> _repairStrategy;
        private readonly object _stateChangeCriticalSection = new object();
        private readonly DisposableCookie _disposableCookie = new DisposableCookie(Resources.PoolDisposed);

        /// <summary>
        /// Creates the resource pool with specific overridable rules for resource pooling.
        /// </summary>
        /// <param name="resourceCollection">A custom resource collection used to store the resources. You may want to customize the order resources are loaned to clients and such.
        /// This parameter must not be <see langword="null"/>.</param>
        /// <param name="reusePreparationStrategy">A custom resource preparation strategy to check resources' state and update them if necessary after they've been returned to the pool. This parameter must not be <see langword="null"/>.</param>
        /// <param name="repairStrategy">A custom strategy to use for attempting to repair broken resources. This parameter must not be <see langword="null"/>.</param>
        /// <param name="commandProcessor">The command processor to enqueue intermediate steps for the resource pool.</param>
        internal GenericPool(IResourceCollection<TResource> resourceCollection, ReusePreparationStrategy<TResource> reusePreparationStrategy, RepairStrategy<TResource> repairStrategy, ICommandProcessor commandProcessor)
        {
            if(resourceCollection == null) throw new ArgumentNullException("resourceCollection");
            if(commandProcessor == null) throw new ArgumentNullException("commandProcessor");
            if(reusePreparationStrategy == null) throw new ArgumentNullException("reusePreparationStrategy");
            if(repairStrategy == null) throw new ArgumentNullException("repairStrategy");

            _resourceCollection = resourceCollection;
            _commandProcessor = commandProcessor;
            // Wrapped to be thread safe because preparation and repair run on command processor
            // threads, possibly several at once.
            _reusePreparationStrategy = reusePreparationStrategy.ToThreadSafe();
            _repairStrategy = repairStrategy.ToThreadSafe();
        }

        /// <summary>
        /// Returns a resource from the pool. The returned resource is marked as checked out. You must give it back when you're done using it.
        /// <seealso cref="RepairStrategy{TResource}"/>
        /// </summary>
        /// <returns>A resource.</returns>
        /// <exception cref="CannotLendResourceException">See exception documentation for details on the types of exceptions and reasons they are thrown.</exception>
        public override TResource Lend()
        {
            // One lock covers every public operation, so disposal, lending and returns never
            // interleave.
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                TResource resource;
                // TryTake gives no resource when none is available, which is reported as an
                // exhausted pool.
                if(!TryLend(out resource))
                    throw new CannotLendResourceException(Resources.PoolExhausted);
                return resource;
            }
        }

        /// <summary>
        /// Tries to take the resource out of the pool for keeps.
        /// </summary>
        /// <returns></returns>
        public override TResource GiveUp()
        {
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                TResource resource;
                // GiveUp takes an available resource first and then has the collection forget it.
                if(!_resourceCollection.TryTake(out resource))
                    throw new CannotGiveUpResourceException(Resources.PoolExhausted);
                try
                {
                    // The collection stops tracking it, so the caller owns the resource for good
                    // and must not return it.
                    _resourceCollection.Forget(resource);
                }
                catch(CannotForgetResourceException)
                {
                    // If forgetting fails, the resource is put back before throwing, so the pool
                    // loses nothing.
                    _resourceCollection.AcceptBack(resource);
                    throw new CannotGiveUpResourceException(Resources.CannotGiveUpResourceInternalError);
                }
                return resource;
            }
        }

        /// <summary>
        /// Used by Lend. It adds the disposed check and lock around TryTake so other pool types can
        /// lend without throwing.
        /// </summary>
        internal override bool TryLend(out TResource resource)
        {
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                return _resourceCollection.TryTake(out resource);
            }
        }

        /// <summary>
        /// Allows you to return a resource back to the pool.
        /// Returned resource cannot be given back a second time, otherwise the <see cref="IResourceCollection{TResource}"/> will throw a <see cref="CannotAcceptResourceException"/>.
        /// The resource is prepared for reuse in the background by the reuse preparation strategy.
        /// </summary>
        /// <param name="resource">The resource to return.</param>
        /// <exception cref="ArgumentNullException">Thrown when null resource is sent.</exception>
        /// <exception cref="CannotAcceptResourceException">The resource being returned is not registered in the pool (wasn't lent),
        /// or has already been returned (accepted).</exception>
        public override void AcceptBack(TResource resource)
        {
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                // Reserving under the lock rejects a second or unknown return at once, before any
                // background work is queued.
                ReserveRightToReturnResource(resource);
                // Preparation runs on the command processor. The resource is only lendable again
                // once the command puts it back in the collection.
                var command = new PrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resource);
                _commandProcessor.EnqueueCommand(command);
            }
        }

        /// <summary>
        /// Allows you to return a broken resource back to the pool. 
        /// Returned resource cannot be given back a second time, otherwise the <see cref="IResourceCollection{TResource}"/> will throw a <see cref="CannotAcceptResourceException"/>. 
        /// The resource is passed in the background to the <see cref="RepairStrategy{TResource}"/> and then prepared for reuse.
        /// </summary>
        /// <param name="resource">The broken resource to return.</param>
        /// <exception cref="ArgumentNullException">Thrown when null resource is sent.</exception>
        /// <exception cref="CannotAcceptResourceException">The resource being returned is not registered in the pool (wasn't lent). Or it is already
        /// in the pool (i.e. it has been returned to the pool already).</exception>
        /// <seealso cref="RepairStrategy{TResource}"/>
        public override void AcceptBackBroken(TResource resource)
        {
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                // Same reservation as AcceptBack, so a broken resource cannot be returned twice
                // either.
                ReserveRightToReturnResource(resource);
                // Repair comes before preparation, and both run off the caller's thread.
                var command = new RepairAndPrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resource, _repairStrategy);
                _commandProcessor.EnqueueCommand(command);
            }
        }

        private void ReserveRightToReturnResource(TResource resource)
        {
            // Checked here so both return paths reject null before touching the collection.
            if(resource == null) throw new ArgumentNullException("resource");
            try
            {
                _resourceCollection.ReserveRightToReturnResource(resource);
            }
            catch(InvalidOperationException ex)
            {
                // The collection reports bad returns as InvalidOperationException, and callers see
                // CannotAcceptResourceException with the same message.
                throw new CannotAcceptResourceException(ex.Message);
            }
        }

        public override void RegisterLentResource(TResource resource)
        {
            lock(_stateChangeCriticalSection)
            {
                _disposableCookie.ThrowIfDisposed();
                if(resource == null) throw new ArgumentNullException("resource");
                // The resource is recorded as lent, so a later AcceptBack of it is accepted.
                _resourceCollection.RegisterResourceAsTaken(resource);
            }
        }

        /// <summary>
        /// Frees all resources allocated by this pool when it is finalized.
        /// </summary>
        ~GenericPool()
        {
            // The command processor is disposed here too, so the finalizer path also frees its
            // wait handle and registrations.
            Dispose(true);
        }

        /// <summary>
        /// Frees all resources obtained by this pool.
        /// </summary>
        protected virtual void Dispose(bool calledFromFinalizer)
        {
            lock(_stateChangeCriticalSection)
            {
                if(_disposableCookie.IsDisposed)
                    return;

                // Disposing the processor drops pending commands and blocks until queued ones
                // finish, and it happens while the pool lock is held.
                _commandProcessor.Dispose();
                _disposableCookie.MarkAsDisposed();
            }
        }

        /// <summary>
        /// Frees all resources allocated by the resource collection (and letting go of registered resources).
        /// Any calls will throw a <see cref="ObjectDisposedException"/>.
        /// </summary>
        public override void Dispose()
        {
            Dispose(false);
            // The explicit dispose already freed everything, so finalization is skipped.
            GC.SuppressFinalize(this);
        }
    }
}
