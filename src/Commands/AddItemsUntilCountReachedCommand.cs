/*
 * A fill command that keeps creating resources and adding them to the collection until the
 * intended count is reached or its shared token source is cancelled. It then releases one slot of
 * the coordination semaphore, whether it finished, was cancelled or threw.
 */
using System;
using System.Threading;

namespace PoolKit.Commands
{
	internal class AddItemsUntilCountReachedCommand<TResource> : Command
	{
		private readonly IResourceCollection<TResource> _resourceCollection;
		private readonly int _intendedResourceCount;
		private readonly CancellationTokenSource _cancellationToken;
		private readonly ResourceCreationStrategy<TResource> _resourceCreationStrategy;
		private readonly Semaphore _coordinationSemaphore;

		public AddItemsUntilCountReachedCommand(IResourceCollection<TResource> resourceCollection, int intendedResourceCount, CancellationTokenSource cancellationToken, ResourceCreationStrategy<TResource> resourceCreationStrategy, Semaphore coordinationSemaphore)
		{
			if (resourceCollection == null) throw new ArgumentNullException("resourceCollection");
			if (cancellationToken == null) throw new ArgumentNullException("cancellationToken");
			if (resourceCreationStrategy == null) throw new ArgumentNullException("resourceCreationStrategy");
			if (coordinationSemaphore == null) throw new ArgumentNullException("coordinationSemaphore");

			if (intendedResourceCount <= 0) throw new ArgumentOutOfRangeException("intendedResourceCount", Resources.ExpectingNumberGreaterThanZero);
			// Create is called on the command's thread without any lock, so only a strategy
			// declaring itself multithreaded is accepted.
			if (resourceCreationStrategy.ThreadingContract != ThreadingContract.Multithreaded) throw new ArgumentException("Expecting a thread-safe strategy", "resourceCreationStrategy");

			_resourceCollection = resourceCollection;
			_intendedResourceCount = intendedResourceCount;
			_cancellationToken = cancellationToken;
			_resourceCreationStrategy = resourceCreationStrategy;
			_coordinationSemaphore = coordinationSemaphore;
		}

		public override void Execute()
		{
			try
			{
				// Count and cancellation are rechecked before each add, so adds by other threads
				// or a Stop end the loop early.
				while (_resourceCollection.Count < _intendedResourceCount && !_cancellationToken.IsCancellationRequested)
				{
					try
					{
						_resourceCollection.Add(_resourceCreationStrategy.Create());
					}
					catch (ArgumentNullException)
					{
						// An ArgumentNullException from creating or adding is reported as a null
						// resource, and an add rejection as a duplicate.
						throw new CannotAddResourceException(Resources.CannotAddNullResource);
					}
					catch (CannotAddResourceException)
					{
						throw new CannotAddResourceException(Resources.CannotAddDuplicateResource);
					}
				}
			}
			finally
			{
				// Runs on every exit path, so the slot is released even when an exception escapes.
				_coordinationSemaphore.Release();
			}
		}
		
	}
}
