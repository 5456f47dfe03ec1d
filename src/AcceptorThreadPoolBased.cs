/*
 * Prepares returned resources on the .NET thread pool instead of dedicated threads. Each Accept or
 * AcceptBroken call queues one work item that runs a prepare command or a repair-and-prepare
 * command. A shared counter tracks items that are queued but not yet finished. Dispose marks the
 * acceptor disposed, then polls the counter every 200 ms until it reaches zero, so it returns only
 * after every queued command has run.
 */
using System;
using System.Threading;
using PoolKit.Strategies.Repairing;
using PoolKit.Strategies.ReusePreparation;

namespace PoolKit
{
    internal class AcceptorThreadPoolBased<TResource> : IAcceptor<TResource> where TResource : class
    {
        private readonly IResourceCollection<TResource> _resourceCollection;
        private readonly ReusePreparationStrategy<TResource> _reusePreparationStrategy;
        private readonly RepairStrategy<TResource> _repairStrategy;
        private readonly object _stateChangeCriticalSection = new object();
        private bool _disposed;
        /// <summary>
        /// Raised before an item is queued, and lowered when the item finishes or when queuing
        /// fails.
        /// </summary>
        private int _enqueuedTasksCount;

        public AcceptorThreadPoolBased(IResourceCollection<TResource> resourceCollection, ReusePreparationStrategy<TResource> reusePreparationStrategy, RepairStrategy<TResource> repairStrategy)
        {
            if (resourceCollection == null) { throw new ArgumentNullException("resourceCollection"); }
            if (reusePreparationStrategy == null) { throw new ArgumentNullException("reusePreparationStrategy"); }
            if (repairStrategy == null) { throw new ArgumentNullException("repairStrategy"); }

            _resourceCollection = resourceCollection;
            // Always wrapped, because several thread pool items may run the strategies at the same
            // time.
            _reusePreparationStrategy = reusePreparationStrategy.ToThreadSafe();
            _repairStrategy = repairStrategy.ToThreadSafe();
        }

        public void Accept(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                if (resource == null) { throw new ArgumentNullException("resource"); }

                var command = new PrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resource);
                EnqueueCommand(command);
            }
        }

        private void EnqueueCommand(Command command)
        {
            // Incremented before queuing so the item is already counted when it starts, and
            // Dispose cannot see zero while it is pending.
            Interlocked.Increment(ref _enqueuedTasksCount);
            try
            {
                // UnsafeQueueUserWorkItem does not carry the caller's execution context into the
                // work item.
                ThreadPool.UnsafeQueueUserWorkItem(_ =>
                {
                    // The count drops whether Execute returns or throws.
                    try { command.Execute(); }
                    finally { Interlocked.Decrement(ref _enqueuedTasksCount); }
                }, null);
            }
            catch (Exception)
            {
                // Without this, an item that was never queued would keep the count above zero and
                // Dispose would poll forever.
                Interlocked.Decrement(ref _enqueuedTasksCount);
                throw;
            }
        }

        public void AcceptBroken(TResource resource)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                if (resource == null) { throw new ArgumentNullException("resource"); }

                var command = new RepairAndPrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resource, _repairStrategy);
                EnqueueCommand(command);
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) { throw new ObjectDisposedException(Resources.AcceptorAlreadyDisposed); }
        }

        public void Dispose()
        {
            lock (_stateChangeCriticalSection)
            {
                if (_disposed) { return; }

                _disposed = true;
                // CompareExchange with 0 and 0 reads the value atomically without changing it.
                // With two items pending, Dispose sleeps in 200 ms steps until both finish.
                while (Interlocked.CompareExchange(ref _enqueuedTasksCount, 0, 0) != 0)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(200d));
                }
            }
        }
    }
}
