using System;
using System.Diagnostics.Contracts;
using PoolKit.Extensions;
using PoolKit.Strategies.Creation;

namespace PoolKit
{
	/// <summary>
	/// Represents an instance of a dynamic pool whose behavior is partially controlled by the supplied strategies.
	/// </summary>
	/// <typeparam name="TResource">Resource type</typeparam>
	/// <remarks>
	/// Thread-safe.
	/// </remarks>
	internal class DynamicPool<TResource> : Pool<TResource> where TResource : class
	{
		private readonly MutablePool<TResource> _pool;

		private readonly ResourceCreationStrategy<TResource> _resourceCreationStrategy;

		/// <summary>
		/// Initializes a new dynamic pool.
		/// </summary>
		/// <param name="underlyingPool">Pool</param>
		/// <param name="resourceCreationStrategy">Strategy used for creating new resources.</param>
		public DynamicPool(MutablePool<TResource> underlyingPool, ResourceCreationStrategy<TResource> resourceCreationStrategy)
		{
			if (underlyingPool == null) throw new ArgumentNullException("underlyingPool");
			if (resourceCreationStrategy == null) throw new ArgumentNullException("resourceCreationStrategy");

			_pool = underlyingPool;
			// Creation may run on many lending threads at once, so it is wrapped when not already
			// thread-safe.
			_resourceCreationStrategy = resourceCreationStrategy.ToThreadSafe();
		}

		/// <summary>
		/// Gets an instance of the requested resource from the pool, creating a new one if none is available.
		/// </summary>
		/// <returns>
		/// An instance of a resource.
		/// </returns>
		public override TResource Lend()
		{
			TResource resource;
			// Never returns null: TryLend either returns a resource or throws.
			TryLend(out resource); // Attempts to create a new resource if pool is empty
			return resource;
		}

		public override TResource GiveUp()
		{
			return _pool.GiveUp();
		}

		/// <summary>
		/// Gets an instance of the requested resource from the pool.
		/// If there were none, new ones are created.
		/// </summary>
		/// <remarks>
		/// Since the pool is dynamic, it can return resources when the number of resources
		/// is less than the maximum allowed. Even only the minimum number is available.
		/// In those cases if another request for a resource is made, the pool internally
		/// grows to accommodate more resources without impacting the returned result.
		/// </remarks>
		/// <returns><c>true</c></returns>
		internal override bool TryLend(out TResource resource)
		{
			var resourceWasLent = _pool.TryLend(out resource);

			if (!resourceWasLent)
			{
				try
				{
					resource = _resourceCreationStrategy.Create();
				}
				catch (Exception exception)
				{
					// Exceptions that must not be wrapped propagate as they are; all others become
					// CannotLendResourceException.
					if (exception.IsNotWrappable())
						throw;

					throw new CannotLendResourceException(Resources.NonWorkingResourceCreationStrategyDetected.FormatWith(_resourceCreationStrategy), exception);
				}
				// A null result counts as a broken strategy, not as an empty pool.
				if (resource == null)
					throw new CannotLendResourceException(Resources.ResourceProducingStrategyFailedNullsOrSameThings
						.FormatWith(_resourceCreationStrategy));

				try
				{
					// The new resource is recorded as lent so the pool will recognize it when it
					// is handed back.
					_pool.RegisterLentResource(resource);
				}
				catch (CannotAddResourceException exception)
				{
					// Registering fails when the strategy returned a resource the pool already
					// knows, reported with the same message as null.
					throw new CannotLendResourceException(Resources.ResourceProducingStrategyFailedNullsOrSameThings
						.FormatWith(_resourceCreationStrategy), exception);
				}
			}
			// Always true, because each failure path throws instead of returning false.
			return true;
		}

		/// <summary>
		/// Accepts a resource back into the pool.
		/// </summary>
		/// <remarks>
		/// The resource will be accepted either in this pool if it recognizes it or in the next one if it doesn't.
		/// </remarks>
		public override void AcceptBack(TResource resource)
		{
			_pool.AcceptBack(resource);
		}

		/// <summary>
		/// Accepts back resources in the pool.
		/// </summary>
		/// <remarks>
		/// The resource will be accepted either in this pool if it recognizes it or in the next one if it doesn't.
		/// </remarks>
		public override void AcceptBackBroken(TResource resource)
		{
			_pool.AcceptBackBroken(resource);
		}

		public override void Dispose()
		{
			_pool.Dispose();
		}
	}
}
