/*
 * Extends GenericPool with a list of disposable observers that are disposed together with the
 * pool. Dispose disposes each observer in enumeration order and only then runs the base disposal,
 * whatever the value of calledFromFinalizer.
 */
namespace PoolKit
{
    using System.Collections.Generic;

    internal class GenericPoolDisposableObserverFriendly<TResource> : GenericPool<TResource>
        where TResource : class
    {
        private readonly IEnumerable<System.IDisposable> _observers;

        internal GenericPoolDisposableObserverFriendly(
            IResourceCollection<TResource> resourceCollection,
            ReusePreparationStrategy<TResource> reusePreparationStrategy,
            RepairStrategy<TResource> repairStrategy,
            ICommandProcessor commandProcessor,
            IEnumerable<System.IDisposable> observers
            )
            : base(resourceCollection, reusePreparationStrategy, repairStrategy, commandProcessor)
        {
            // A null list is rejected, while an empty list is allowed and makes disposal behave
            // exactly like the base pool's.
            if (observers == null)
            {
                throw new System.ArgumentNullException("observers");
            }

            _observers = observers;
        }

        protected override void Dispose(bool calledFromFinalizer)
        {
            foreach (var observer in _observers)
            {
                observer.Dispose();
            }

            base.Dispose(calledFromFinalizer);
        }
    }
}
