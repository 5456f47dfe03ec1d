namespace PoolKit
{
    using System;
    using PoolKit.Commands;
    using PoolKit.Extensions;

    /// <summary>
    /// The <seealso cref="RepairAndPrepareForReuseCommand{TResource}"/> can be used by a <seealso cref="CommandProcessor"/> to have a <seealso cref="RepairStrategy{TResource}"/> repair a given <seealso cref="TResource"/> and have a <seealso cref="ReusePreparationStrategy{TResource}"/> prepare it for reuse before given back.
    /// </summary>
    /// <typeparam name="TResource">The type of resource that should be repaired.</typeparam>
    internal class RepairAndPrepareForReuseCommand<TResource> : ResourceCommand<TResource>
        where TResource : class
    {
        private readonly ReusePreparationStrategy<TResource> _reusePreparationStrategy;
        private readonly IResourceCollection<TResource> _resourceCollection;
        private readonly RepairStrategy<TResource> _repairStrategy;
        private readonly PrepareForReuseCommand<TResource> _prepareForReuseCommand;

        /// <summary>
        /// Initializes a new instance of the <seealso cref="RepairAndPrepareForReuseCommand{TResource}"/> class.
        /// </summary>
        /// <param name="reusePreparationStrategy">The preparation strategy to be used for preparing the <paramref name="resource"/> for reuse.</param>
        /// <param name="resourceCollection">The <seealso cref="ResourceCollection{TResource}"/> to return the resource to.</param>
        /// <param name="resource">The resource to work on.</param>
        /// <param name="repairStrategy">The <seealso cref="RepairStrategy{TResource}"/> to be used for repairing the <paramref name="resource"/>.</param>
        public RepairAndPrepareForReuseCommand(ReusePreparationStrategy<TResource> reusePreparationStrategy, IResourceCollection<TResource> resourceCollection, TResource resource, RepairStrategy<TResource> repairStrategy)
            : base(resource)
        {
            if (reusePreparationStrategy == null)
            {
                throw new ArgumentNullException("reusePreparationStrategy");
            }

            if (resourceCollection == null)
            {
                throw new ArgumentNullException("resourceCollection");
            }

            if (repairStrategy == null)
            {
                throw new ArgumentNullException("repairStrategy");
            }

            _reusePreparationStrategy = reusePreparationStrategy;
            _repairStrategy = repairStrategy;
            _resourceCollection = resourceCollection;
            _prepareForReuseCommand = new PrepareForReuseCommand<TResource>(_reusePreparationStrategy, _resourceCollection, Resource);
        }

        /// <summary>
        /// This method is part of the <seealso cref="Command"/>-interface. It performs the work associated with this specific <seealso cref="Command"/> object, namely to repair and prepare a given resource for reuse.
        /// </summary>
        /// <exception cref="ReplacingResourceProducesDuplicateException">Replacing the broken resource with a new one has caused a resource to be added while resuming work on the broken one that did not go according to the promised <seealso cref="ThreadingContract"/>.</exception>
        public override void Execute()
        {
            try
            {
                TResource maybeReplacedResource = _repairStrategy.Repair(Resource);
                // Reference equality is used, not Equals, so a repair that returns an equal but
                // distinct object still counts as a substitution.
                if (!object.ReferenceEquals(maybeReplacedResource, Resource))
                {
                    // A substitute is pooled without reuse preparation.
                    _resourceCollection.AcceptSubstitution(Resource, maybeReplacedResource);
                }
                else
                {
                    _prepareForReuseCommand.Execute();
                }
            }
            catch (ReplacingResourceProducesDuplicateException e)
            {
                // exceptions can only be contructed with references, hence string concatenation
                throw new ReplacingResourceProducesDuplicateException(StringExtensions.FormatWith("{0}. {1}", e.Message, Resources.ReplacingProducingDuplicatesCheckYourStrategy.FormatWith(_repairStrategy.ToString())));
            }
            catch (FailedToPrepareResourceForReuseException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (e.IsNotWrappable())
                {
                    throw;
                }

                // exceptions can only be contructed with references, hence string concatenation
                throw new FailedToRepairResourceException(Resources.RepairingResourceFailed.FormatWith(Environment.NewLine, _repairStrategy.ToString(), Resource.ToString()), e);
            }
        }
    }
}
