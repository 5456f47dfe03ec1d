using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a generic contract for objects wishing to implement logic applied
	/// to resources as they are being made available for further usage.
	/// </summary>
	/// <typeparam name="TResource">The type of resource to be controlled by this <see cref="Pool{TResource}"/>.</typeparam>
	public abstract class ReusePreparationStrategy<TResource> : ResourceStrategy
	{
		/// <summary>
		/// Called before a resource is put back into the pool.
		/// It prepares the resource for reuse.
		/// </summary>
		/// <param name="resourceToBeReused">The resource to be prepared.</param>
		/// <remarks>
		/// This method is called only for resources being put back in the pool.
		/// It is not called at resource creation time.
		/// </remarks>
		public abstract void PrepareForReuse(TResource resourceToBeReused);
	}
}
