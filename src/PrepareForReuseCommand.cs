namespace PoolKit
{
    using System;
    using PoolKit.Commands;
    using PoolKit.Extensions;

    /// <summary>
    /// The <seealso cref="PrepareForReuseCommand{TResource}"/> can be used by a <seealso cref="CommandProcessor"/> to have a <seealso cref="ResourcePreparingForReusePart{TResource}"/> prepare a given <seealso cref="Resource"/> for reuse.
    /// </summary>
    /// <typeparam name="TResource">The type of resource to be prepared for reuse.</typeparam>
    internal class PrepareForReuseCommand<TResource> : ResourceCommand<TResource>
        where TResource : class
    {
        /// <summary>
        /// Prepares the resource and then hands it back to the collection. If preparation throws,
        /// the resource is never returned and stays recorded as given away.
        /// </summary>
        private readonly ReusePreparationStrategy<TResource> _reusePreparationStrategy;
        private readonly IResourceCollection<TResource> _resourceCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrepareForReuseCommand{TResource}"/> class.
        /// </summary>
        /// <param name="reusePreparationStrategy">The <seealso cref="ReusePreparationStrategy{TResource}"/> which should be used for preparation of the given resource for reuse.</param>
        /// <param name="resourceCollection">The <seealso cref="ResourceCollection{TResource}"/> to return the <paramref name="resource"/> to when done.</param>
        /// <param name="resource">The resource to prepare for reuse.</param>
        public PrepareForReuseCommand(ReusePreparationStrategy<TResource> reusePreparationStrategy, IResourceCollection<TResource> resourceCollection, TResource resource)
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

            _reusePreparationStrategy = reusePreparationStrategy;
            _resourceCollection = resourceCollection;
        }

        /// <summary>
        /// This method is part of the <seealso cref="Command"/>-interface. It performs the work associated with this specific <seealso cref="Command"/> object, namely to prepare the resource for reuse and accept it back to the <seealso cref="ResourceCollection{TResource}"/>.
        /// </summary>
        public override void Execute()
        {
            try
            {
                _reusePreparationStrategy.PrepareForReuse(Resource);
                _resourceCollection.AcceptBack(Resource);
            }
            catch (CannotAcceptResourceException)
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
                throw new FailedToPrepareResourceForReuseException(Resources.ReusePreparationStrategyFailed.FormatWith(Environment.NewLine, _reusePreparationStrategy.ToString(), Resource.ToString()), e);
            }
        }
    }
}
