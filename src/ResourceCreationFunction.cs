namespace PoolKit
{
    using System;

    /// <summary>
    /// Simple wrapper class for a strategy's behaviour of creating a <seealso cref="TResource"/>.
    /// </summary>
    /// <typeparam name="TResource">The type of resources that can be created by this <seealso cref="ResourceCreationFunction{TResource}"/>.</typeparam>
    public class ResourceCreationFunction<TResource> : ResourceCreationStrategy<TResource>
    {
        /// <summary>
        /// A null result from this function is rejected by its callers and not here.
        /// PoolToleratingStarvation turns it into FailedToConstructResourceException.
        /// </summary>
        private readonly Func<TResource> _creationFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceCreationFunction{TResource}"/> class.
        /// </summary>
        /// <param name="creationFunction">The <paramref name="creationFunction"/> that should be executed whenever a <seealso cref="ResourceCreationStrategy{TResource}"/> is requested to create a new <seealso cref="TResource"/>.</param>
        /// <param name="threadingContract">The <seealso cref="ThreadingContract"/> needed for this creation function.</param>
        public ResourceCreationFunction(Func<TResource> creationFunction, ThreadingContract threadingContract)
        {
            if (creationFunction == null)
            {
                throw new ArgumentNullException("creationFunction");
            }

            _creationFunction = creationFunction;
            // The contract is stored as given, and callers use it to decide whether concurrent
            // calls must be serialized.
            _threadingContract = threadingContract;
        }

        private readonly ThreadingContract _threadingContract;
        /// <summary>
        /// Gets the <seealso cref="ThreadingContract"/> of this creation function.
        /// </summary>
        public override ThreadingContract ThreadingContract
        {
            get { return _threadingContract; }
        }

        /// <summary>
        /// Executes the creation function that was given upon construction of this <seealso cref="ResourceCreationFunction{TResource}"/>.
        /// </summary>
        /// <returns>A new <seealso cref="TResource"/> object.</returns>
        public override TResource Create()
        {
            // Each call must produce a distinct instance, because returning one already on loan is
            // treated as a creation failure.
            return _creationFunction();
        }
    }
}
