using System;
using System.Diagnostics.Contracts;

namespace PoolKit.Strategies.Creation
{
	internal static class ResourceCreationStrategyExtensions
	{
		/// <summary>
		/// Converts the strategy to a thread-safe version unless it is already thread safe.
		/// </summary>
		public static ResourceCreationStrategy<TResource> ToThreadSafe<TResource>(this ResourceCreationStrategy<TResource> strategy)
		{
			if (strategy == null) throw new ArgumentNullException("strategy");

			// Returning the instance unchanged avoids double locking and the constructor's
			// rejection.
			if (strategy.ThreadingContract == ThreadingContract.Multithreaded) return strategy;
			return new ResourceCreationStrategyThreadSafe<TResource>(strategy);
		}
	}
}
