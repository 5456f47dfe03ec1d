namespace PoolKit
{
    using System;


    /// <summary>
    /// Simple wrapper class for a strategy's behaviour of preparing a <seealso cref="TResource"/> for reuse.
    /// </summary>
    /// <typeparam name="TResource">The type of resources that can be prepared by this <seealso cref="ReusePreparationFunction{TResource}"/>.</typeparam>
    public class ReusePreparationFunction<TResource> : ReusePreparationStrategy<TResource>
    {
        /// <summary>
        /// Any exception this action throws is wrapped by PrepareForReuseCommand into
        /// FailedToPrepareResourceForReuseException.
        /// </summary>
        private readonly Action<TResource> _reusePreparationAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReusePreparationFunction{TResource}"/> class.
        /// </summary>
        /// <param name="reusePreparationAction">The <paramref name="reusePreparationAction"/> that should be executed whenever a <seealso cref="ReusePreparationStrategy{TResource}"/> is requested to prepare a <seealso cref="TResource"/> for reuse.</param>
        /// <param name="threadingContract">The <seealso cref="ThreadingContract"/> needed for this preparation function.</param>
        public ReusePreparationFunction(Action<TResource> reusePreparationAction, ThreadingContract threadingContract)
        {
            if (reusePreparationAction == null)
            {
                throw new ArgumentNullException("reusePreparationAction");
            }

            _reusePreparationAction = reusePreparationAction;
            // The contract is stored as given, and callers use it to decide whether concurrent
            // calls must be serialized.
            _threadingContract = threadingContract;
        }

        private readonly ThreadingContract _threadingContract;
        /// <summary>
        /// Gets the <seealso cref="ThreadingContract"/> of this preparation function.
        /// </summary>
        public override ThreadingContract ThreadingContract
        {
            get { return _threadingContract; }
        }

        /// <summary>
        /// Executes the preparation for reuse function that was given upon construction of this <see cref="ReusePreparationFunction{TResource}"/>.
        /// </summary>
        /// <param name="resourceToBeReused">The resource to be used.</param>
        public override void PrepareForReuse(TResource resourceToBeReused)
        {
            // The resource is changed in place, and the same reference is what gets returned to
            // the collection.
            _reusePreparationAction(resourceToBeReused);
        }
    }
}
