using System;
using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// A thread-safe decorator class.
	/// Ensures that a repair operation is always performed by only one thread at a time.
	/// </summary>
	internal class RepairStrategyThreadSafe<TResource> : RepairStrategy<TResource>
	{
		/// <summary>
		/// Calls are forwarded to this strategy only while holding the lock below.
		/// </summary>
		private readonly RepairStrategy<TResource> _nonThreadSafeStrategy;

		/// <summary>
		/// Initializes a new instance of the <see cref="RepairStrategyThreadSafe{TResource}"/> class.
		/// </summary>
		/// <param name="nonThreadSafeStrategy">A repair strategy that is not thread-safe.</param>
		public RepairStrategyThreadSafe(RepairStrategy<TResource> nonThreadSafeStrategy)
		{
			if (nonThreadSafeStrategy == null) throw new ArgumentNullException("nonThreadSafeStrategy");
			// Wrapping an already thread-safe strategy would add a redundant lock, so it is
			// rejected; use ToThreadSafe to get the wrapper only when needed.
			if (nonThreadSafeStrategy.ThreadingContract == ThreadingContract.Multithreaded)
			{
				throw new ArgumentException(Resources.AlreadyAThreadSafeStrategy);
			}

			_nonThreadSafeStrategy = nonThreadSafeStrategy;
		}

		/// <summary>
		/// Shows the wrapped strategy so messages that format this object name the real strategy.
		/// </summary>
		public override string ToString()
		{
			return _nonThreadSafeStrategy.ToString();
		}

		private readonly object _operationExecutionCriticalSection = new object();

		public override TResource Repair(TResource resourceToRepair)
		{
			// Serializes every repair, so concurrent callers wait while one repair runs.
			lock (_operationExecutionCriticalSection)
			{
				return _nonThreadSafeStrategy.Repair(resourceToRepair);
			}
		}

		public override ThreadingContract ThreadingContract
		{
			get { return ThreadingContract.Multithreaded; }
		}

	}

}
