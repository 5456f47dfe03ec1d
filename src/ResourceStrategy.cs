using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// Defines a generic contract to be followed by any resource handling strategy.
	/// </summary>
	public abstract class ResourceStrategy
	{
		/// <summary>
		/// Gets a value indicating whether contained strategy logic is thread-safe.
		/// </summary>
		/// <value><see cref="PoolKit.ThreadingContract.Multithreaded"/> if the strategy is guaranteed to be thread safe; <see cref="PoolKit.ThreadingContract.Singlethreaded"/> otherwise.</value>
		public virtual ThreadingContract ThreadingContract
		{
			// Defaults to single-threaded so that callers wrap any strategy that does not
			// explicitly claim thread safety; subclasses override to opt out of wrapping.
			get { return ThreadingContract.Singlethreaded; }
		}
	}
}
