using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a generic contract for objects implementing a strategy for selecting a resource from a collection.
	/// </summary>
	internal abstract class ResourceSelectionStrategy<TResource> : ResourceStrategy 
		where TResource : class
	{
		/// <summary>
		/// Selects an element from a collection.
		/// </summary>
		/// <param name="collection">The collection being searched for an element.</param>
		/// <returns>The selected element if one could be selected. <c>null</c> otherwise.</returns>
		public abstract Pooled<TResource> Select(IEnumerable<Pooled<TResource>> collection);

		/// <summary>
		/// Selection is declared thread-safe by default; a subclass that keeps shared state must
		/// override this.
		/// </summary>
		public override ThreadingContract ThreadingContract
		{
			get { return ThreadingContract.Multithreaded; }
		}
	}
}
