/*
 * Returns the strategy itself when it already declares a multithreaded contract. Otherwise it
 * returns a locking ReusePreparationStrategyThreadSafe wrapper, so callers can use the result from
 * any thread.
 */
using System;

namespace PoolKit.Strategies.ReusePreparation
{
    internal static class ReusePreparationStrategyExtensions
    {
        public static ReusePreparationStrategy<TResource> ToThreadSafe<TResource>(this ReusePreparationStrategy<TResource> strategy)
        {
            if(strategy == null) throw new ArgumentNullException("strategy");
            if(strategy.ThreadingContract == ThreadingContract.Multithreaded) return strategy;

            return new ReusePreparationStrategyThreadSafe<TResource>(strategy);
        }
    }
}
