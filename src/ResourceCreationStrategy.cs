using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a generic contract for objects wishing to implement a new resource creation strategy.
	/// </summary>
	public abstract class ResourceCreationStrategy<TResource> : ResourceStrategy
	{
		/// <summary>
		/// Creates a new resource.
		/// </summary>
		/// <returns>A resource being created.</returns>
		public abstract TResource Create();
	}
}
