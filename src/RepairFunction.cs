namespace PoolKit
{
    using System;

    /// <summary>
    /// Simple wrapper class for a strategy's behaviour of repairing <seealso cref="TResource"/>s.
    /// </summary>
    /// <typeparam name="TResource">The type of resources that can be repaired by this <seealso cref="RepairStrategy"/>.</typeparam>
    public class RepairFunction<TResource> : RepairStrategy<TResource>
    {
        /// <summary>
        /// Whatever this function returns becomes the repaired resource. A reference other than the
        /// input makes the pool replace the input with the result.
        /// </summary>
        private readonly Func<TResource, TResource> _repairFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepairFunction{TResource}"/> class.
        /// </summary>
        /// <param name="repairFunction">The repairFunction that should be executed whenever a <seealso cref="RepairStrategy"/> is requested to repair a <seealso cref="TResource"/>.</param>
        /// <param name="threadingContract">The <seealso cref="ThreadingContract"/> needed for this repair function.</param>
        public RepairFunction(Func<TResource, TResource> repairFunction, ThreadingContract threadingContract)
        {
            if (repairFunction == null)
            {
                throw new ArgumentNullException("repairFunction");
            }

            _repairFunction = repairFunction;
            // The contract is stored as given, and callers use it to decide whether concurrent
            // calls must be serialized.
            _threadingContract = threadingContract;
        }

        private readonly ThreadingContract _threadingContract;
        /// <summary>
        /// Gets the <seealso cref="ThreadingContract"/> of this repair function.
        /// </summary>
        public override ThreadingContract ThreadingContract
        {
            get { return _threadingContract; }
        }

        /// <summary>
        /// Executes the repair function that was given upon construction of this <seealso cref="RepairFunction{TResource}"/>.
        /// </summary>
        /// <param name="resource">The <seealso cref="TResource"/> that should be repaired.</param>
        /// <returns>A <seealso cref="TResource"/> that is supposed to be a repaired or the same resource.</returns>
        public override TResource Repair(TResource resource)
        {
            // Null input and any exceptions are passed through unchanged; wrapping happens in the
            // command that calls this.
            return _repairFunction(resource);
        }
    }
}
