/*
 * Creates a fresh StopwatchAdapted around a new System.Diagnostics.Stopwatch on every call.
 */
namespace PoolKit
{
    using System.Diagnostics;

    internal class StopwatchFactory : IStopwatchFactory
    {
        public IStopwatch Create()
        {
            return new StopwatchAdapted(new Stopwatch());
        }
    }
}
