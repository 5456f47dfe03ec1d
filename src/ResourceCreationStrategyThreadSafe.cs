using System;
using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// A thread-safety decorator class.
	/// Ensures that a resource creation call is never reentrant and resources are always created in an atomic way,
	/// signalling the completion of the creation only after the resource has been created.
	/// </summary>
	internal class ResourceCreationStrategyThreadSafe<TResource> : ResourceCreationStrategy<TResource> 
	{
		private readonly ResourceCreationStrategy<TResource> _nonThreadSafeStrategy;
		public ResourceCreationStrategyThreadSafe(ResourceCreationStrategy<TResource> nonThreadSafeStrategy)
		{
			// Rejects strategies already claiming thread safety; ToThreadSafe checks this before
			// wrapping.
			if (nonThreadSafeStrategy == null) throw new ArgumentNullException("nonThreadSafeStrategy");
			if (nonThreadSafeStrategy.ThreadingContract == ThreadingContract.Multithreaded)
			{
				throw new ArgumentException(Resources.AlreadyAThreadSafeStrategy);
			}

			_nonThreadSafeStrategy = nonThreadSafeStrategy;
		}

		private readonly object _operationExecutionCriticalSection = new object();
		public override TResource Create()
		{
			// One lock per wrapper: creations through the same wrapper never overlap, but separate
			// wrappers of one strategy may.
			lock (_operationExecutionCriticalSection)
			{
				return _nonThreadSafeStrategy.Create();
			}
		}

		/// <summary>
		/// Reports the wrapped strategy so error messages name the strategy that failed.
		/// </summary>
		public override string ToString()
		{
			return _nonThreadSafeStrategy.ToString();
		}

		public override ThreadingContract ThreadingContract
		{
			get { return ThreadingContract.Multithreaded; }
		}
	}
}
