namespace PoolKit
{
    using System;
    using System.Collections.Generic;
    using PoolKit.Strategies.Creation;
    using PoolKit.Strategies.Repairing;
    using PoolKit.Strategies.ReusePreparation;


    /// <summary>
    /// The <seealso cref="Pools"/> class supplies factory methods for creating new <seealso cref="Pool{TResource}"/>-instances.
    /// </summary>
    public static class Pools
    {
        /// <summary>
        /// Builds a fixed pool with no creation or eviction. Resources come only from
        /// resourcesToPool and from the repair strategy's substitutes.
        /// </summary>
        private static Pool<TResource> CreateStaticPool<TResource>(IEnumerable<TResource> resourcesToPool,
                                                            ReusePreparationStrategy<TResource> reusePreparationStrategy,
                                                            RepairStrategy<TResource> repairStrategy) where TResource : class
        {
            if (resourcesToPool == null)
            {
                throw new ArgumentNullException("resourcesToPool");
            }

            if (reusePreparationStrategy == null)
            {
                throw new ArgumentNullException("reusePreparationStrategy");
            }

            if (repairStrategy == null)
            {
                throw new ArgumentNullException("repairStrategy");
            }

            var resourceCollection = new ResourceCollection<TResource>(resourcesToPool);
            var commandProcessor = new CommandProcessorThreadPoolBased();
            return new GenericPool<TResource>(
                                            resourceCollection,
                                            reusePreparationStrategy,
                                            repairStrategy,
                                            commandProcessor);
        }

        /// <summary>
        /// Creates a static pool to tolerate starvation by allowing it to create new <seealso cref="TResource"/>s using <paramref name="resourceCreationStrategy"/> when <seealso cref="Pool{TResource}.Lend()"/> is called and the static pool is empty.
        /// </summary>
        /// <typeparam name="TResource">The type of resources to be pooled.</typeparam>
        /// <param name="resourceCreationStrategy">A <seealso cref="ResourceCreationStrategy{TResource}"/> for creating resources when the static pool is empty.</param>
        /// <param name="resourcesToPool">The resources to put in the static pool.</param>
        /// <param name="reusePreparationStrategy">A <seealso cref="ReusePreparationStrategy{TResource}"/> to leave each <seealso cref="TResource"/> according to needs of the subsequent user.</param>
        /// <param name="repairStrategy">A <seealso cref="RepairStrategy{TResource}"/> to enable replacing broken <seealso cref="TResource"/>s with new ones.</param>
        /// <returns>A static <seealso cref="Pool{TResource}"/> that uses <paramref name="resourceCreationStrategy"/> for creating <seealso cref="TResource"/>s as-needed when empty.</returns>
        /// <exception cref="ArgumentException"><paramref name="resourcesToPool"/> contains a null reference.</exception>
        /// <exception cref="ArgumentNullException">Not all of the <seealso cref="Strategy"/>-s given to this construction method is non-null.</exception>
        public static Pool<TResource> CreateStaticPoolToleratingStarvation<TResource>(IEnumerable<TResource> resourcesToPool,
                                                                                    ReusePreparationStrategy<TResource> reusePreparationStrategy,
                                                                                    RepairStrategy<TResource> repairStrategy,
                                                                                    ResourceCreationStrategy<TResource> resourceCreationStrategy) where TResource : class
        {

            // These arguments are checked here as well, so the exception is raised before any pool
            // or command processor is built.
            if (resourcesToPool == null)
            {
                throw new ArgumentNullException("resourcesToPool");
            }

            if (reusePreparationStrategy == null)
            {
                throw new ArgumentNullException("reusePreparationStrategy");
            }

            if (repairStrategy == null)
            {
                throw new ArgumentNullException("repairStrategy");
            }

            if (resourceCreationStrategy == null)
            {
                throw new ArgumentNullException("resourceCreationStrategy");
            }

            // The inner pool is static. The wrapper adds extra resources only when it is empty,
            // and those extras are never pooled.
            var staticPool = CreateStaticPool(resourcesToPool, reusePreparationStrategy, repairStrategy);
            return new PoolToleratingStarvation<TResource>(staticPool, resourceCreationStrategy);
        }

        /// <summary>
        /// Creates a dynamic <seealso cref="Pool{TResource}"/> that can grow and reduce the amount of pooled resources on the fly using a <seealso cref="ResourceCreationStrategy{TResource}"/> for creating >seeealso cref="TResource"/>-s as the need rises and destroying them if they sit idling for too long or there are too many pooled resources.
        /// </summary>
        /// <typeparam name="TResource">The type of resources this <seealso cref="Pool{TResource}"/> pools.</typeparam>
        /// <param name="resourcesToPool">The resources to put in the pool when constructing it. Must not be empty and must have at least as many entries as <paramref name="minimumCountOfResources"/> specifies because they will be pre-fetched at construction.</param>
        /// <param name="reusePreparationStrategy">The <seealso cref="ReusePreparationStrategy{TResource}"/> to govern how each pooled <seealso cref="TResource"/> should be resurfaced between borrowings.</param>
        /// <param name="repairStrategy">The <seealso cref="RepairStrategy{TResource}"/> to govern how a <seealso cref="TResource"/> should be repaired upon its return to this <seealso cref="Pool{TResource}"/>.</param>
        /// <param name="creationStrategy">The <seealso cref="ResourceCreationStrategy{TResource}"/> determining how this pool lends resources when its current amount of resources is below the given <paramref name="minimumCountOfResources"/>.</param>
        /// <param name="minimumCountOfResources">The minimum counts of resources to be contained within this pool. If this <seealso cref="Pool{TResource}"/>'s internal buffer is below or at this level, new resources are created using <paramref name="creationStrategy"/> to keep the amount of resources at least at this level. Must be atleast 0.</param>
        /// <param name="minimumResourceIdleTimeNeededToEvictIt">The threshold for the minimum amount of time a resource must sit idle before this <seealso cref="Pool{TResource}"/> is allowed to evict it. The counts of resources within this <seealso cref="Pool{TResource}"/> will never go below <paramref name="minimumCountOfResources"/>. Must be non-negative.</param>
        /// <returns>A dynamic <seealso cref="Pool{TResource}"/>.</returns>
        /// <exception cref="ArgumentNullException">Not all of the arguments given to this construction method is non-null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumResourceIdleTimeNeededToEvictIt"/> is negative.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumCountOfResources"/> is negative.</exception>
        /// <exception cref="ArgumentException"><paramref name="resourcesToPool"/> contains a null reference.</exception>
        public static Pool<TResource> CreateDynamicPool<TResource>(IEnumerable<TResource> resourcesToPool,
                                                                    ReusePreparationStrategy<TResource> reusePreparationStrategy,
                                                                    RepairStrategy<TResource> repairStrategy,
                                                                    ResourceCreationStrategy<TResource> creationStrategy,
                                                                    int minimumCountOfResources,
                                                                    TimeSpan minimumResourceIdleTimeNeededToEvictIt) where TResource : class
        {
            if (resourcesToPool == null)
            {
                throw new ArgumentNullException("resourcesToPool");
            }

            if (reusePreparationStrategy == null)
            {
                throw new ArgumentNullException("reusePreparationStrategy");
            }

            if (repairStrategy == null)
            {
                throw new ArgumentNullException("repairStrategy");
            }

            if (creationStrategy == null)
            {
                throw new ArgumentNullException("creationStrategy");
            }

            // A minimum of zero is allowed, and in that case no enforcer is started.
            if (minimumCountOfResources < 0)
            {
                throw new ArgumentOutOfRangeException("minimumCountOfResources", Resources.ExpectingNonNegativeNumber);
            }

            // A zero idle time is allowed, which makes any idle resource a candidate for eviction.
            if (minimumResourceIdleTimeNeededToEvictIt < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("minimumResourceIdleTimeNeededToEvictIt", Resources.NegativeTimeSpansNotAllowed);
            }

            var baseCollection = new ResourceCollection<TResource>(resourcesToPool);
            // The resources are passed a second time so their idle-time tracking can start from
            // construction.
            var resourceCollectionUsageTracking = new ResourceCollectionUsageTracking<TResource>(baseCollection, resourcesToPool, new StopwatchFactory());

            // The thread-safe creation strategy is shared by the enforcer and by DynamicPool,
            // which may call it concurrently.
            var resourceCreationStrategyThreadSafe = creationStrategy.ToThreadSafe();
            var repairStrategyThreadSafe = repairStrategy.ToThreadSafe();
            var reusePreparationStrategyThreadSafe = reusePreparationStrategy.ToThreadSafe();
            var commandProcessor = new CommandProcessorThreadPoolBased();

            var observers = new List<System.IDisposable>();

            // start management of minimum counts of resources if necessary, i.e. minimum count is more than 0
            if (minimumCountOfResources > 0)
            {
                var minimumCountOfResourcesEnforcer = new CollectionMinimumCountEnforcer<TResource>(resourceCollectionUsageTracking, commandProcessor, minimumCountOfResources, resourceCreationStrategyThreadSafe, 1);
                minimumCountOfResourcesEnforcer.Start();
                observers.Add(minimumCountOfResourcesEnforcer);
            }

            // The eviction manager should always run as it is the one limiting the count of resources to possibly be below minimumCountOfresources
            // start eviction manager
            var minimumAmountOfResourcesWhichIsAllowedToBeEvicted = minimumCountOfResources + 1;  // we never want the count of resources to be zero, thus we plus 1
            var resourceEvictionManager = new ResourceEvictionManager<TResource>(commandProcessor, resourceCollectionUsageTracking, minimumResourceIdleTimeNeededToEvictIt, minimumAmountOfResourcesWhichIsAllowedToBeEvicted);
            resourceEvictionManager.Start();
            observers.Add(resourceEvictionManager);

            // The observers list lets disposing the pool stop the enforcer and the eviction
            // manager too.
            var pool = new GenericPoolDisposableObserverFriendly<TResource>(
                                                            resourceCollectionUsageTracking,
                                                            reusePreparationStrategyThreadSafe,
                                                            repairStrategyThreadSafe,
                                                            commandProcessor,
                                                            observers);

            return new DynamicPool<TResource>(pool, resourceCreationStrategyThreadSafe);

        }
    }
}
