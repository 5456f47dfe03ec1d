using System;
using System.Threading;

namespace PoolKit
{
	/// <summary>
	/// Allows objects to hold a null value that may becomes initialized at a later stage, possibly from another thread.
	/// Readers may wait for the instance to be initialized without burning processor time.
	/// </summary>
	internal class Waitable<T> where T : class
	{
		private readonly object _criticalSection = new object();
		private T _value;

		/// <summary>
		/// Sets the underlying reference to <paramref name="value"/> and awakens threads waiting for this to happen.
		/// </summary>
		/// <param name="value">The value to be contained from now on.</param>
		public void Initialize(T value)
		{
			// Null marks "not set yet", so it cannot be stored as a value.
			if (value == null) throw new ArgumentNullException("value");

			lock (_criticalSection)
			{
				// One-shot: a second Initialize throws instead of replacing the value.
				if (_value != null)
				{
					throw new InvalidOperationException("Value has already been set");
				}

				_value = value;
				Monitor.PulseAll(_criticalSection); // Wakes up all threads sitting in Monitor.Wait(criticalSection) below
			}
		}

		/// <summary>
		/// Allows waiting until value has been initialized and returns it.
		/// </summary>
		public T WaitUntilValueIsSet()
		{
			lock (_criticalSection)
			{
				// Loops because Wait may wake without the value being set.
				while (_value == null)
				{
					Monitor.Wait(_criticalSection); //Guarantees, after the pulse, that _value has been initialized and flushed to memory thanks to the lock.
				}
			}
			// Read outside the lock, which holds because the value, once set, never changes.
			return _value;
		}
	}
}
