/*
 * Wraps a reuse preparation strategy that is not declared multithreaded. It runs every
 * PrepareForReuse call under one lock and then reports itself as multithreaded. ToString shows the
 * wrapped strategy.
 */
using System;

namespace PoolKit
{
    internal class ReusePreparationStrategyThreadSafe<TResource> : ReusePreparationStrategy<TResource>
    {
        private readonly ReusePreparationStrategy<TResource> _nonThreadSafeStrategy;
        private readonly object _operationExecutionCriticalSection = new object();

        public ReusePreparationStrategyThreadSafe(ReusePreparationStrategy<TResource> nonThreadSafeStrategy)
        {
            if(nonThreadSafeStrategy == null) throw new ArgumentNullException("nonThreadSafeStrategy");
            // Strategies that are already multithreaded are refused, so no strategy gets wrapped
            // twice.
            if(nonThreadSafeStrategy.ThreadingContract == ThreadingContract.Multithreaded) throw new ArgumentException(Resources.AlreadyAThreadSafeStrategy);

            _nonThreadSafeStrategy = nonThreadSafeStrategy;
        }

        public override string ToString()
        {
            return _nonThreadSafeStrategy.ToString();
        }

        public override void PrepareForReuse(TResource resourceToBeReused)
        {
            // One call at a time through this wrapper; callers on other threads block here until
            // the running call returns.
            lock(_operationExecutionCriticalSection)
            {
                _nonThreadSafeStrategy.PrepareForReuse(resourceToBeReused);
            }
        }

        public override ThreadingContract ThreadingContract
        {
            get { return ThreadingContract.Multithreaded; }
        }
    }
}
