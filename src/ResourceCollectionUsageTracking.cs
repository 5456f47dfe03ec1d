using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using PoolKit.Commands;

namespace PoolKit
{
	/// <summary>
	/// Decorates a <see cref="IResourceCollection{TResource}"/> and records the last usage time of its resources.
	/// This allows the determination of resources that have not been used at all or have not been used in a long time.
	/// </summary>
	internal class ResourceCollectionUsageTracking<TResource> : IResourceCollectionUsageTracking<TResource> where TResource : class
	{
		private readonly IResourceCollection<TResource> _resourceCollection;
		private readonly IStopwatchFactory _stopwatchFactory;
		/// <summary>
		/// A null stopwatch marks a resource that is lent out; a running one tracks idle time since
		/// its last return or addition.
		/// </summary>
		private readonly Dictionary<Pooled<TResource>, IStopwatch> _resourcesToLastUsageTime = new Dictionary<Pooled<TResource>, IStopwatch>();

		public ResourceCollectionUsageTracking(IResourceCollection<TResource> resourceCollection, IEnumerable<TResource> startingPoolOfResources, IStopwatchFactory stopwatchFactory)
		{
			if (resourceCollection == null) throw new ArgumentNullException("resourceCollection");
			if (startingPoolOfResources == null) throw new ArgumentNullException("startingPoolOfResources");
			if (stopwatchFactory == null) throw new ArgumentNullException("stopwatchFactory");

			_resourceCollection = resourceCollection;
			_stopwatchFactory = stopwatchFactory;

			foreach (var resource in startingPoolOfResources)
			{
				// Starting resources count as idle from construction time.
				_resourcesToLastUsageTime[new Pooled<TResource>(resource)] = _stopwatchFactory.CreateAndStart();
			}
		}

		/// <summary>
		/// Gets a list of resources that have not been used for at least the time supplied.
		/// </summary>
		/// <remarks>
		/// A resource is considered to have been used whenever it was taken out for reuse.
		/// </remarks>
		/// <param name="minumumResourceIdleTime">The minimum amount of time to wait from last usage before considering the resource idle.</param>
		/// <returns>A list of idle resources.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="minumumResourceIdleTime"/> is negative.</exception>
		public ReadOnlyCollection<TResource> GetResourcesSittingIdle(TimeSpan minumumResourceIdleTime)
		{
			// Zero is allowed and returns every resource in the pool.
			if (minumumResourceIdleTime < TimeSpan.Zero) throw new ArgumentOutOfRangeException("minumumResourceIdleTime", Resources.NegativeTimeSpansNotAllowed);

			var result = new List<TResource>();
			lock (_resourcesToLastUsageTime)
			{
				foreach (var resourceUsage in _resourcesToLastUsageTime)
				{
					// Lent resources, marked by a null stopwatch, are never reported idle.
					if (resourceUsage.Value != null && resourceUsage.Value.Elapsed >= minumumResourceIdleTime)
					{
						result.Add(resourceUsage.Key.Resource);
					}
				}
			}

			return result.AsReadOnly();
		}

		/// <summary>
		/// Gets the longest time a resource has been sitting idle.
		/// </summary>
		/// <remarks>
		/// A resource usage is counted only if it was taken out through <see cref="TryTake"/> and freed via <see cref="AcceptBack"/>.
		/// </remarks>
		/// <returns>The maximum time any resource has sitting idle.</returns>
		/// <exception cref="ResourceCollectionEmptyException">Thrown when the collection is empty holds no resources.</exception>
		public TimeSpan GetMaxResourceIdleTime()
		{
			var maxSittingTime = TimeSpan.Zero;
			lock (_resourcesToLastUsageTime)
			{
				// An empty map throws, but one where every resource is lent returns zero.
				if (_resourcesToLastUsageTime.Count == 0)
				{
					throw new ResourceCollectionEmptyException(Resources.CannotGetMaxIdleTimeForResourceBecauseCollectionIsEmpty);
				}

				foreach (var resourceUsage in _resourcesToLastUsageTime)
				{
					if (resourceUsage.Value != null && resourceUsage.Value.Elapsed > maxSittingTime)
					{
						maxSittingTime = resourceUsage.Value.Elapsed;
					}
				}
			}

			return maxSittingTime;
		}

		public bool TryTake(out TResource resource)
		{
			// The collection is updated before the map, so for a moment the map may still show a
			// lent resource as idle.
			var removed = _resourceCollection.TryTake(out resource);
			if (removed)
			{
				lock (_resourcesToLastUsageTime)
				{
					// Kept in the map with null rather than removed, so lent resources stay
					// tracked.
					_resourcesToLastUsageTime[new Pooled<TResource>(resource)] = null;
				}
			}

			return removed;
		}

		/// <summary>
		/// Records as last usage the time the resource instance was returned.
		/// </summary>
		/// <param name="resource"></param>
		public void AcceptBack(TResource resource)
		{
			_resourceCollection.AcceptBack(resource);
			lock (_resourcesToLastUsageTime)
			{
				// The restart of idle time happens only after the collection accepts the resource;
				// if it throws, the map is left unchanged.
				_resourcesToLastUsageTime[new Pooled<TResource>(resource)] = _stopwatchFactory.CreateAndStart();
			}
		}

		public void AcceptSubstitution(TResource resourceBeingSubstituted, TResource substitution)
		{
			_resourceCollection.AcceptSubstitution(resourceBeingSubstituted, substitution);
			lock (_resourcesToLastUsageTime)
			{
				// The replaced resource leaves the map; the substitution starts its idle time now.
				_resourcesToLastUsageTime.Remove(new Pooled<TResource>(resourceBeingSubstituted));
				_resourcesToLastUsageTime[new Pooled<TResource>(substitution)] = _stopwatchFactory.CreateAndStart(); // Substitution is considered last usage because its being sent back under that expectation
			}
		}

		public void Add(TResource newResource)
		{
			_resourceCollection.Add(newResource);
			lock (_resourcesToLastUsageTime)
			{
				// Added only if the collection accepted it, so a rejected duplicate leaves no map
				// entry.
				_resourcesToLastUsageTime[new Pooled<TResource>(newResource)] = _stopwatchFactory.CreateAndStart();
			}
		}

		public void ReserveRightToReturnResource(TResource resource)
		{
			// Not reflected in the map; idle tracking changes only when the resource is accepted
			// back.
			_resourceCollection.ReserveRightToReturnResource(resource);
		}

		public bool TryEvict(TResource resourceToEvict)
		{
			var evicted = _resourceCollection.TryEvict(resourceToEvict);
			// A failed eviction leaves the map untouched, so the resource is still tracked.
			if (evicted)
			{
				lock (_resourcesToLastUsageTime)
				{
					_resourcesToLastUsageTime.Remove(new Pooled<TResource>(resourceToEvict));
				}
			}
			return evicted;
		}

		public void RegisterResourceAsTaken(TResource resource)
		{
			// Unlike TryTake, this leaves the map entry as it is.
			_resourceCollection.RegisterResourceAsTaken(resource);
		}

		public void Forget(TResource resource)
		{
			_resourceCollection.Forget(resource);
			lock (_resourcesToLastUsageTime)
			{
				// Removed after the collection forgets it, so idle queries no longer return it.
				_resourcesToLastUsageTime.Remove(new Pooled<TResource>(resource));
			}
		}

		public int Count
		{
			get { return _resourceCollection.Count; }
		}

		/// <summary>
		/// Subscriptions go straight to the inner collection, so handlers get that collection as
		/// sender.
		/// </summary>
		public event EventHandler ItemCountUp
		{
			add { _resourceCollection.ItemCountUp += value; }
			remove { _resourceCollection.ItemCountUp -= value; }
		}

		public event EventHandler ItemCountDown
		{
			add { _resourceCollection.ItemCountDown += value; }
			remove { _resourceCollection.ItemCountDown -= value; }
		}
	}
}
