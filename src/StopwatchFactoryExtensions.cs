using System;

namespace PoolKit
{
	internal static class StopwatchFactoryExtensions
	{
		/// <summary>
		/// Creates a stopwatch and starts it immediately.
		/// </summary>
		public static IStopwatch CreateAndStart(this IStopwatchFactory stopwatchFactory)
		{
			if (stopwatchFactory == null) throw new ArgumentNullException("stopwatchFactory");

			// Started right after creation, so Elapsed counts from this call.
			var stopwatch = stopwatchFactory.Create();
			stopwatch.Start();
			return stopwatch;
		}
	}
}
