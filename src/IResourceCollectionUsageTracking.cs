namespace PoolKit
{
    using System.Collections.ObjectModel;


    /// <summary>
    /// The <seealso cref="IResourceCollectionUsageTracking{TResource}"/> interface is a wrapping interface to provide usage tracking of resources i.e.
    /// since what moment is a resource idle. This tracking is necessary in order to be able to evit resources
    /// sitting idle for too long.
    /// </summary>
    /// <typeparam name="TResource">The type of resources that should be tracked.</typeparam>
    internal interface IResourceCollectionUsageTracking<TResource> : IResourceCollection<TResource>
        where TResource : class
    {
        /// <summary>
        /// Returns a list of <seealso cref="TResource"/>-objects that has been idle for at least <paramref name="minumumResourceIdleTime"/>.
        /// </summary>
        /// <param name="minumumResourceIdleTime">The minimum amount of time a resource must have been idle before returning it in the returned collection.</param>
        /// <returns>Almost what is described above. Uncertainty is due to the fact that passing of time during execution of this method may render <seealso cref="TResource"/>-objects to belong in the returned collection. Although the correct time is ultimately reached i.e. the <seealso cref="TResource"/>-objects that are in the returned collection are guaranteed to have been idle for the said minimum amount of time.</returns>
        ReadOnlyCollection<TResource> GetResourcesSittingIdle(System.TimeSpan minumumResourceIdleTime);

        /// <summary>
        /// Returns the longest amount of time an item has been idle.
        /// </summary>
        /// <returns>The <seealso cref="TimeSpan"/> that has passed since the idlest resource became idle.</returns>
        System.TimeSpan GetMaxResourceIdleTime();
    }
}
