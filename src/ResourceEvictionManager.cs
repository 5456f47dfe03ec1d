using System;
using System.Collections.ObjectModel;
using System.Threading;
using PoolKit.Commands;

namespace PoolKit
{
    /// <summary>
    /// Monitors the resource it is configured to monitor and when evictable resources have been detected this class will schedule 
    /// eviction of those resource in the specified <paramref name="commandProcessor"/>.
    /// </summary>
    /// <typeparam name="TResource"></typeparam>
    internal class ResourceEvictionManager<TResource> : IDisposable where TResource : class
    {
        /// <summary>
        /// Events from this collection drive rescheduling, and its count and idle times decide what
        /// may be evicted.
        /// </summary>
        private readonly IResourceCollectionUsageTracking<TResource> _resourceCollection;
        private readonly ICommandProcessor _commandProcessor;

        private bool _monitoring;
        /// <summary>
        /// True while one EvictAndReschedule is registered with the command processor, so at most
        /// one is pending at a time.
        /// </summary>
        private bool _scheduledEviction;

        private readonly TimeSpan _minimumResourceIdleTime;
        /// <summary>
        /// Eviction runs only while the collection holds strictly more than this many resources.
        /// With 3, a collection of 3 is left alone.
        /// </summary>
        private readonly int _minimumCountOfResourcesForEvictionToKickIn;
        private CancellationTokenSource _cancellationToken;
        private readonly DisposableCookie _disposableCookie = new DisposableCookie(Resources.MonitorAlreadyDisposed);
        /// <summary>
        /// Guards _scheduledEviction and the evict-then-reschedule sequence, which can run on the
        /// event thread and on a command processor thread at once.
        /// </summary>
        private readonly object _stateChangeCriticalSection = new object();

        /// <summary>
        /// Constructs the monitor imposing the specified evictions rules to the evictions happening on the specified 
        /// <paramref name="resourceCollection"/>. All scheduled evictions will happen in the specified <paramref name="commandProcessor"/>.
        /// </summary>
        /// <param name="commandProcessor"></param>
        /// <param name="resourceCollection"></param>
        /// <param name="minimumResourceIdleTime"></param>
        /// <param name="minimumCountOfResourcesForEvictionToKickIn"></param>
        public ResourceEvictionManager(ICommandProcessor commandProcessor, IResourceCollectionUsageTracking<TResource> resourceCollection, TimeSpan minimumResourceIdleTime, 
                                        int minimumCountOfResourcesForEvictionToKickIn)
        {
            if(commandProcessor == null) throw new ArgumentNullException("commandProcessor");
            if(resourceCollection == null) throw new ArgumentNullException("resourceCollection");
            if(minimumCountOfResourcesForEvictionToKickIn < 0) 
                throw new ArgumentOutOfRangeException("minimumCountOfResourcesForEvictionToKickIn", Resources.ExpectingNonNegativeNumber);
            if(minimumResourceIdleTime < TimeSpan.Zero) 
                throw new ArgumentOutOfRangeException("minimumResourceIdleTime", Resources.NegativeTimeSpansNotAllowed);

            _resourceCollection = resourceCollection;
            _minimumCountOfResourcesForEvictionToKickIn = minimumCountOfResourcesForEvictionToKickIn;
            _minimumResourceIdleTime = minimumResourceIdleTime;
            _commandProcessor = commandProcessor;
        }
        
        /// <summary>
        /// Starts monitoring.
        /// </summary>
        public void Start()
        {
            _disposableCookie.ThrowIfDisposed();
            if(_monitoring) throw new InvalidOperationException(Resources.CannotStartMonitorThatIsRunning);

            // A fresh source per Start, so a Stop followed by a Start is not seen as cancelled.
            _cancellationToken = new CancellationTokenSource();
            _monitoring = true;
            // Subscribing before the first schedule means a count rise during Start still reaches
            // ScheduleEviction, and the flag keeps duplicates out.
            _resourceCollection.ItemCountUp += ResourceCollectionItemCountUp;
            ScheduleEviction();
        }

        /// <summary>
        /// Stops monitoring.
        /// </summary>
        public void Stop()
        {
            _disposableCookie.ThrowIfDisposed();
            if(!_monitoring) throw new InvalidOperationException(Resources.CannotStopMonitorThatIsStopped);

            // Under the lock, a ScheduleEviction under way finishes its registration before Stop
            // returns, and every later one sees the cancellation.
            lock(_stateChangeCriticalSection)
            {
                _monitoring = false;
                _resourceCollection.ItemCountUp -= ResourceCollectionItemCountUp;
                // Cancelling does not unregister the pending command. It makes EvictAndReschedule
                // evict nothing and stop rescheduling.
                _cancellationToken.Cancel();
            }
        }

        private bool IsCancelled()
        {
            return _cancellationToken.IsCancellationRequested;
        }

        private bool IsResourceCountSufficientToEvictAnything()
        {
            return _resourceCollection.Count > _minimumCountOfResourcesForEvictionToKickIn;
        }
        
        private void ResourceCollectionItemCountUp(object sender, EventArgs e)
        {
            ScheduleEviction();
        }

        private void ScheduleEviction()
        {
            lock(_stateChangeCriticalSection)
            {
                // Skips when a run is already pending, when the count is at or below the minimum,
                // or when monitoring stopped.
                if(_scheduledEviction || !IsResourceCountSufficientToEvictAnything() || IsCancelled())
                    return;

                try
                {
                    TimeSpan maxResourceIdleTime = _resourceCollection.GetMaxResourceIdleTime();
                    // Waits until the longest-idle resource would reach the minimum idle time.
                    // With a 60 s minimum and 45 s idle, the wait is 15 s.
                    TimeSpan amountOfTimeToWaitBeforeEvictAndReschedule = _minimumResourceIdleTime - maxResourceIdleTime;
                    
                    // Maybe we missed an eviction opportunity. If so just wait zero seconds and run the command.
                    // Can't pass negative time spans to the command processor.
                    if(amountOfTimeToWaitBeforeEvictAndReschedule < TimeSpan.Zero) 
                        amountOfTimeToWaitBeforeEvictAndReschedule = TimeSpan.Zero;

                    _commandProcessor.RegisterDelayedCommand(new ActionCommand(EvictAndReschedule), amountOfTimeToWaitBeforeEvictAndReschedule);
                    _scheduledEviction = true;
                }
                catch(ResourceCollectionEmptyException)
                {
                    // The collection emptied in the meantime; there is nothing to schedule.
                }
            }
        }

        /// <summary>
        /// Runs on the command processor. The flag is cleared first so the ScheduleEviction call
        /// below can register the next run.
        /// </summary>
        private void EvictAndReschedule()
        {
            lock(_stateChangeCriticalSection)
            {
                _scheduledEviction = false;
                EvictIdleResources();
                ScheduleEviction();
            }
        }

        private void EvictIdleResources()
        {
            ReadOnlyCollection<TResource> idleResources = _resourceCollection.GetResourcesSittingIdle(_minimumResourceIdleTime);
            // Count and cancellation are checked before each eviction, so the loop stops as soon
            // as evicting would leave the collection at or under the minimum.
            for(int idleResourceToEvict = 0; idleResourceToEvict < idleResources.Count && IsResourceCountSufficientToEvictAnything() && !IsCancelled(); ++idleResourceToEvict)
            {
                // The result is ignored. A resource lent out since the snapshot may not be
                // evictable, and the loop moves on.
                _resourceCollection.TryEvict(idleResources[idleResourceToEvict]);
            }
        }

        /// <summary>
        /// Releases all resources allocated by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        private void Dispose(bool calledFromFinalizer)
        {
            if(_disposableCookie.IsDisposed)
                return;

            // Stopping first unhooks the collection event before the instance is marked disposed.
            if(_monitoring)
                Stop();
            _disposableCookie.MarkAsDisposed();
        }
    }
}
