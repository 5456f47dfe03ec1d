using System;

namespace PoolKit.Strategies.Repairing
{
	internal static class RepairStrategyExtensions
	{
		/// <summary>
		/// Converts the strategy to a thread-safe version unless it is already thread safe.
		/// </summary>
		public static RepairStrategy<TResource> ToThreadSafe<TResource>(this RepairStrategy<TResource> strategy)
		{
			if (strategy == null) throw new ArgumentNullException("strategy");
			// Returns the same instance when it already claims thread safety, which also avoids
			// the constructor's rejection of such strategies.
			if (strategy.ThreadingContract == ThreadingContract.Multithreaded) return strategy;
			return new RepairStrategyThreadSafe<TResource>(strategy);
		}
	}
}
