namespace PoolKit
{
    using System;

    /// <summary>
    /// The interface represents a stopwatch that can be used for measuring elapsed time.
    /// </summary>
    internal interface IStopwatch
    {
        /// <summary>
        /// Starts or resumes measuring of elapsed time for this interval.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops measuring of elapsed time for this interval.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the total elapsed time measured by the current instance.
        /// </summary>
        TimeSpan Elapsed { get; }
    }
}
