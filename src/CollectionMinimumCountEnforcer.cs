/*
 * Keeps a resource collection topped up to an intended count. Start subscribes to the collection's
 * count-down event and queues a fill at once, and each drop below the target queues another fill
 * command. All fills of one run share a cancellation token source and a semaphore sized to the
 * maximum number of concurrent fill commands. Stop unsubscribes and cancels that token so the
 * fills end their loops.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading;
using PoolKit.Commands;

namespace PoolKit
{
	internal class CollectionMinimumCountEnforcer<TResource> : IDisposable
	{
		private readonly IResourceCollection<TResource> _resourceCollection;
		private readonly ICommandProcessor _commandProcessor;

		private bool _running;
		private CancellationTokenSource _commandCancellationToken = new CancellationTokenSource();
		private readonly DisposableCookie _disposableCookie = new DisposableCookie(Resources.MonitorAlreadyDisposed);
		/// <summary>
		/// Starts with every slot free. Each fill command releases it once when done, and the same
		/// handle is what the command processor is asked to wait on.
		/// </summary>
		private readonly Semaphore _runningCommandsSemaphore;
		private readonly int _intendedCount;
		private readonly ResourceCreationStrategy<TResource> _resourceCreationStrategy;

		public CollectionMinimumCountEnforcer(IResourceCollection<TResource> resourceCollection, ICommandProcessor commandProcessor, int intendedCount, ResourceCreationStrategy<TResource> resourceCreationStrategy, int maximumEnforcerCommandsRunningCount)
		{
			if (resourceCollection == null) throw new ArgumentNullException("resourceCollection");
			if (commandProcessor == null) throw new ArgumentNullException("commandProcessor");
			if (resourceCreationStrategy == null) throw new ArgumentNullException("resourceCreationStrategy");

			if (intendedCount <= 0) throw new ArgumentOutOfRangeException("intendedCount", Resources.ExpectingNumberGreaterThanZero);
			if (maximumEnforcerCommandsRunningCount < 1) throw new ArgumentOutOfRangeException("maximumEnforcerCommandsRunningCount", Resources.ExpectingNumberGreaterThanZero);

			_resourceCollection = resourceCollection;
			_resourceCreationStrategy = resourceCreationStrategy;
			_intendedCount = intendedCount;
			_commandProcessor = commandProcessor;
			_runningCommandsSemaphore = new Semaphore(maximumEnforcerCommandsRunningCount, maximumEnforcerCommandsRunningCount);
		}

		public void Start()
		{
			_disposableCookie.ThrowIfDisposed();
			if (_running) throw new InvalidOperationException(Resources.CannotStartMonitorThatIsRunning);

			// A Stop cancelled the previous token source, so a new one lets this run's fills work.
			if (_commandCancellationToken.IsCancellationRequested) _commandCancellationToken = new CancellationTokenSource();
			_resourceCollection.ItemCountDown += OnItemCountDown;
			_running = true;
			// Queued at once so a collection already below target fills without waiting for a
			// count-down event.
			QueueAddingItems();
		}

		private void OnItemCountDown(object sender, EventArgs e)
		{
			// Example: with a target of 5, the count drops to 4, so one command is queued and adds
			// one resource; at 5 or more nothing is queued.
			if (_resourceCollection.Count >= _intendedCount) return;

			QueueAddingItems();
		}

		private void QueueAddingItems()
		{
			// Each command captures the current token source, so a command made before Stop keeps
			// the cancelled source even after a restart.
			var command = new AddItemsUntilCountReachedCommand<TResource>(_resourceCollection, _intendedCount, _commandCancellationToken, _resourceCreationStrategy, _runningCommandsSemaphore);
			_commandProcessor.RegisterCommandWaitingForHandleSignal(_runningCommandsSemaphore, command);
		}

		public void Stop()
		{
			_disposableCookie.ThrowIfDisposed();
			if (!_running) throw new InvalidOperationException(Resources.CannotStopMonitorThatIsStopped);

			_resourceCollection.ItemCountDown -= OnItemCountDown;
			// Commands made before Stop see cancellation; a later Start makes a new token source.
			_commandCancellationToken.Cancel();
			_running = false;
		}

		protected virtual void Dispose(bool calledFromFinalizer)
		{
			if (_disposableCookie.IsDisposed) return;
			// Stopping first cancels the fills before the token source they read is disposed.
			if (_running) Stop();
			_commandCancellationToken.Dispose();
			_disposableCookie.MarkAsDisposed();
		}

		public void Dispose()
		{
			Dispose(false);
		}
	}
}
