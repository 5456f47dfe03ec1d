using System;

namespace PoolKit
{
	/// <summary>
	/// A trivial strategy that declares all resources as non-repairable.
	/// </summary>
	/// <typeparam name="TResource">The type to pretent decorates.</typeparam>
	public class RepairStrategyNotSupportingRepairs<TResource> : RepairStrategy<TResource>
	{
		/// <summary>
		/// Claims thread safety because Repair keeps no state, so no wrapper is added.
		/// </summary>
		public override ThreadingContract ThreadingContract
		{
			get { return ThreadingContract.Multithreaded; }
		}

		public override TResource Repair(TResource resource)
		{
			// Throws instead of returning null, so callers must not use this strategy where a
			// failed repair is expected to come back as null.
			throw new NotSupportedException("Repairing resources is not supported.");
		}
	}
}
