using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace PoolKit
{
	/// <summary>
	/// A strategy that always picks the first element in the supplied list.
	/// </summary>
	internal class FirstElementSelectionStrategy<TResource> : ResourceSelectionStrategy<TResource>
		where TResource : class
	{
		public override Pooled<TResource> Select(IEnumerable<Pooled<TResource>> collection)
		{
			try
			{
				// Always the first in enumeration order, so the choice depends on how the
				// collection orders its elements.
				return collection.First();
			}
			catch (ArgumentNullException)
			{
				throw new ArgumentNullException("collection");
			}
			catch (InvalidOperationException)
			{
				// An empty collection raises a pool-specific exception instead of returning null.
				throw new CannotSelectResourceException(Resources.CannotSelectFromEmptyCollection);
			}
		}
	}
}
