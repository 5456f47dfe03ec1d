namespace PoolKit
{
    /// <summary>
    /// A set of resources in which each one is either pooled or out on loan. Implementations reject
    /// nulls and duplicates.
    /// </summary>
    internal interface IResourceCollection<TResource>
    {
        /// <summary>
        /// Returns true if there are one or more resources available for being taken. If so, the available resource is returned in the out parameter, otherwise default(<seealso cref="TResource"/>).
        /// </summary>
        /// <param name="resource">If this method returns <c>True</c>, this parameter holds the available resource, otherwise <c>default(<typeparamref name="TResource"/>)</c>.</param>
        /// <returns>False if there are no available resources.</returns>
        bool TryTake(out TResource resource);

        /// <summary>
        /// Registers the given resource as available for acquisition by <seealso cref="TryTake(out TResource)"/>.
        /// </summary>
        /// <param name="resource">The resource to mark as available for taking.</param>
        /// <exception cref="ArgumentNullException">The resource given was a null reference.</exception>
        /// <exception cref="CannotAddResourceException">The resource given has already been added, is already present or given away i.e. this method has already been executed for the given resource.</exception>
        void AcceptBack(TResource resource);

        /// <summary>
        /// Register mapping of <paramref name="resourceBeingSubstituted"/> to <paramref name="substitution"/> resulting in removal of <paramref name="resourceBeingSubstituted"/> and adding of <paramref name="resourceBeingSubstituted"/> to the available resources.
        /// </summary>
        /// <param name="resourceBeingSubstituted">The null reference for <paramref name="substitution"/>. Must have been given away through <seealso cref="TryTake(out TResource)"/> and not yet been returned.</param>
        /// <param name="substitution">The resource replacing <paramref name="resourceBeingSubstituted"/>.</param>
        /// <exception cref="ArgumentNullException">Either <paramref name="resourceBeingSubstituted"/> and/or <paramref name="substitution"/> is a null reference.</exception>
        /// <exception cref="CannotAcceptResourceException"><paramref name="resourceBeingSubstituted"/> has neither been given away by this collection nor been accepted back by <seealso cref="AcceptBack(TResource)"/> or <seealso cref="AcceptSubstitution(TResource,TResource)"/>.</exception>
        void AcceptSubstitution(TResource resourceBeingSubstituted, TResource substitution);

        /// <summary>
        /// Adds a resource directly to the resources of this collection possibly as an addendum to the original collection.
        /// </summary>
        /// <param name="newResource">The new resource which was previously unknown to the <seealso cref="ResourceCollection{TResource}"/>.</param>
        void Add(TResource newResource);

        /// <summary>
        /// Reserve the right to return a resource. This will ensure that only the correct objects are given back through <seealso cref="AcceptBack"/>  or <seealso cref="AcceptSubstitution"/>.
        /// </summary>
        /// <param name="resource">The <seealso cref="TResource"/> to reserve return for.</param>
        void ReserveRightToReturnResource(TResource resource);

        /// <summary>
        /// Gets the current count of pooled resources
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The event informing about a new resource becoming available in the <seealso cref="IResourceCollection{TResource}"/>.
        /// </summary>
        event System.EventHandler ItemCountUp;

        /// <summary>
        /// The event informing about a resource being removed from the <seealso cref="IResourceCollection{TResource}"/>.
        /// </summary>
        event System.EventHandler ItemCountDown;

        /// <summary>
        /// Tries to remove a resource permanently from this <seealso cref="IResourceCollection{TResource}"/> and have it not kept track of at all.
        /// </summary>
        /// <param name="resourceToEvict">The <seealso cref="TResource"/> object to evict.</param>
        /// <returns>True if successfully removed, false otherwise.</returns>
        bool TryEvict(TResource resourceToEvict);

        /// <summary>
        /// Register a resource as taken. This is useful when globally tracking usage of a resource e.g. observing idle time.
        /// </summary>
        /// <remarks>
        /// This is intended for rare uses where one needs to keep track of a resource which is otherwise not under control of the pool. Use it in extreme caution since there is often a more sane way to track resources.
        /// </remarks>
        /// <param name="resource">The <seealso cref="TResource"/> to register as taken.</param>
        void RegisterResourceAsTaken(TResource resource);

        /// <summary>
        /// Forget a globally tracked <seealso cref="TResource"/>. This is useful when globally tracking usage of a resource e.g. observing idle time.
        /// </summary>
        /// <remarks>
        /// This is intended for rare uses where one needs to keep track of a resource which is otherwise not under control of the pool. Use it in extreme caution since there is often a more sane way to track resources.
        /// </remarks>
        /// <param name="resource">The <seealso cref="TResource"/> to register as taken.</param>
        void Forget(TResource resource);
    }
}
