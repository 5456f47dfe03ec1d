namespace PoolKit
{
    /// <summary>
    /// A reuse preparation strategy that does absolutely nothing.
    /// </summary>
    /// <typeparam name="TResource">The type of the resource this strategy is able to prepare for reuse.</typeparam>
    public class ReusePreparationStrategyEmpty<TResource> : ReusePreparationStrategy<TResource>
    {
        /// <summary>
        /// The contract this strategy upholds with regard to thread safety.
        /// </summary>
        public override ThreadingContract ThreadingContract
        {
            // Doing nothing touches no state, so callers may use one instance from many threads
            // without wrapping.
            get { return ThreadingContract.Multithreaded; }
        }

        /// <summary>
        /// Does absolutely nothing.
        /// </summary>
        /// <param name="resourceToBeReused"></param>
        public override void PrepareForReuse(TResource resourceToBeReused)
        {
            // Resources come back exactly as they were returned.
            return;
        }
    }
}
