using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a generic contract for repairing resource objects that are no good anymore.
	/// </summary>
	/// <remarks>
	/// Use by pools when broken resources are handed back to the pools.<br/>
	/// A <see cref="Repair"/> is not guaranteed to succeed in actually repairing the contaminated, 
	/// broken or otherwise inutilisable resource. 
	/// Check the return value to determine whether the resource was successfully repaired or not.
	/// </remarks>
	public abstract class RepairStrategy<TResource> : ResourceStrategy
	{
		/// <summary>
		/// Repairs <paramref name="resource"/> if possible.
		/// </summary>
		/// <param name="resource">The resource to repair.</param>
		/// <returns>The repaired resource if it could be repaired, <c>null</c> if not.</returns>
		public abstract TResource Repair(TResource resource);
	}
}
