/*
 * Adapts a System.Diagnostics.Stopwatch to IStopwatch by forwarding Start, Stop and Elapsed, so
 * idle-time tracking reads elapsed time through that interface.
 */
using System;
using System.Diagnostics;

namespace PoolKit
{
	/// <summary>
	/// A thin-wrapper around the <see cref="System.Diagnostics.Stopwatch"/> class.
	/// </summary>
	internal class StopwatchAdapted : IStopwatch
	{
		private readonly Stopwatch _stopwatch;
		public StopwatchAdapted(Stopwatch stopwatch)
		{
			if (stopwatch == null) throw new ArgumentNullException("stopwatch");

			_stopwatch = stopwatch;
		}
		public void Start()
		{
			_stopwatch.Start();
		}
		public void Stop()
		{
			_stopwatch.Stop();
		}

		public TimeSpan Elapsed
		{
			get { return _stopwatch.Elapsed; }
		}
	}
}
