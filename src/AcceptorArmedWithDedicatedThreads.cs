/*
 * Hands resources returned to a pool to a fixed set of foreground worker threads, which prepare
 * them for reuse and repair broken ones first. Accept and AcceptBroken wrap each resource in a
 * command and add it to one shared blocking queue. Each worker takes and runs commands until
 * disposal begins, then runs whatever is still queued. Dispose sets the disposing flag, adds a
 * dummy command to wake a blocked worker, and waits until the last worker signals the event. Each
 * worker that exits but is not the last adds another dummy command, so the wake-up passes from
 * thread to thread.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using PoolKit.Strategies.Repairing;
using PoolKit.Strategies.ReusePreparation;

namespace PoolKit
{
    internal class AcceptorArmedWithDedicatedThreads<TResource> : IAcceptor<TResource> where TResource : class
    {
        /// <summary>
        /// Upper bound on workers; the constructor accepts only 1 to 10.
        /// </summary>
        private const int MaxWorkingThreadCount = 10;
        private readonly IResourceCollection<TResource> _resourceCollection;
        private readonly ReusePreparationStrategy<TResource> _reusePreparationStrategy;
        private readonly Thread[] _workingThreads;
        /// <summary>
        /// Shared by all workers; Take blocks while it is empty.
        /// </summary>
        private readonly BlockingCollection<Command> _commands = new BlockingCollection<Command>();
        private readonly RepairStrategy<TResource> _repairStrategy;
        /// <summary>
        /// Dispose holds this lock while it waits for the workers, so an Accept call made during
        /// disposal waits and then finds the acceptor disposed.
        /// </summary>
        private readonly object _disposalInProgressCriticalSection = new object();
        /// <summary>
        /// Set only by the last worker to exit; Dispose waits on it.
        /// </summary>
        private readonly ManualResetEvent _allThreadsQuit = new ManualResetEvent(initialState: false);
        private bool _disposed;
        /// <summary>
        /// Changed only through Interlocked because workers decrement it concurrently.
        /// </summary>
        private int _activeWorkingThreads;
        /// <summary>
        /// Volatile so that workers, which read it without the lock, see the value Dispose sets.
        /// </summary>
        private volatile bool _isDisposing;

        public AcceptorArmedWithDedicatedThreads(int numberOfWorkerThreads, IResourceCollection<TResource> resourceCollection, ReusePreparationStrategy<TResource> reusePreparationStrategy, RepairStrategy<TResource> repairStrategy)
        {
            if (resourceCollection == null) { throw new ArgumentNullException("resourceCollection"); }
            if (reusePreparationStrategy == null) { throw new ArgumentNullException("reusePreparationStrategy"); }
            if (repairStrategy == null) { throw new ArgumentNullException("repairStrategy"); }
            // For example, 0 or 11 throws ArgumentOutOfRangeException.
            if (numberOfWorkerThreads <= 0 || numberOfWorkerThreads > MaxWorkingThreadCount) { throw new ArgumentOutOfRangeException("numberOfWorkerThreads", Resources.ExpectingPositiveNumberLessThan.FormatWith(MaxWorkingThreadCount)); }

            _resourceCollection = resourceCollection;
            // Thread-safe wrappers are used only when more than one worker can call the strategies
            // at once; a single worker uses them as given.
            _repairStrategy = numberOfWorkerThreads > 1 ? repairStrategy.ToThreadSafe() : repairStrategy;
            _reusePreparationStrategy = numberOfWorkerThreads > 1 ? reusePreparationStrategy.ToThreadSafe() : reusePreparationStrategy;
            _workingThreads = new Thread[numberOfWorkerThreads];
            InitializeAndStartWorkingThreads(numberOfWorkerThreads);
        }

        private void InitializeAndStartWorkingThreads(int numberOfWorkerThreads)
        {
            try
            {
                for (int i = 0; i < numberOfWorkerThreads; ++i)
                {
                    // Foreground threads keep the process running until they return, which happens
                    // only after disposal begins.
                    _workingThreads[i] = new Thread(ProcessResourceTasks) { IsBackground = false };
                    _workingThreads[i].Start();
                    // Counted after Start, so on failure the count holds only threads that
                    // actually started, and Dispose waits for those.
                    Interlocked.Increment(ref _activeWorkingThreads);
                }
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public void Accept(TResource resourceToBeReused)
        {
            lock (_disposalInProgressCriticalSection)
            {
                ThrowIfDisposed();
                if (resourceToBeReused == null) { throw new ArgumentNullException("resourceToBeReused"); }

                // Runs later on whichever worker takes it.
                _commands.Add(new PrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resourceToBeReused));
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
        }

        public void AcceptBroken(TResource resource)
        {
            lock (_disposalInProgressCriticalSection)
            {
                ThrowIfDisposed();
                if (resource == null) { throw new ArgumentNullException("resource"); }

                _commands.Add(new RepairAndPrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, resource, _repairStrategy));
            }
        }

        private void ProcessResourceTasks()
        {
            try
            {
                // A worker blocked in Take checks the flag again only after it gets a command,
                // which is why dummy commands are added on shutdown.
                while (!_isDisposing) { DequeueAndRunTask(); }
                // Commands still queued after disposal starts are still run, so no returned
                // resource is skipped.
                DrainCommandQueue();
            }
            finally
            {
                // With 3 workers, the first to exit brings the count to 2 and adds a dummy. The
                // second brings it to 1 and adds another. The third brings it to 0 and sets the
                // event.
                if (Interlocked.Decrement(ref _activeWorkingThreads) == 0) { _allThreadsQuit.Set(); }
                else { _commands.Add(new DummyCommand()); }
            }
        }

        private void DrainCommandQueue()
        {
            Command command;
            // TryTake returns false at once on an empty queue instead of blocking.
            while (_commands.TryTake(out command)) { command.Execute(); }
        }

        private void DequeueAndRunTask()
        {
            Command command = _commands.Take();
            command.Execute();
        }

        public void Dispose()
        {
            lock (_disposalInProgressCriticalSection)
            {
                if (_disposed) { return; }
                
                _isDisposing = true;
                // Wakes one worker that may be blocked in Take.
                _commands.Add(new DummyCommand());
                
                _allThreadsQuit.WaitOne();
                // Closed only after every worker has signalled, and no worker touches it
                // afterwards.
                _allThreadsQuit.Close();
                _disposed = true;
            }
        }
    }
}
