namespace PoolKit
{
    /// <summary>
    /// The interface provides method(s) to create desired <seealso cref="IStopwatch"/>-objects
    /// </summary>
    internal interface IStopwatchFactory
    {
        /// <summary>
        /// Creates a new <seealso cref="IStopwatch"/> object.
        /// </summary>
        /// <returns>A new <seealso cref="IStopwatch"/> object.</returns>
        IStopwatch Create();
    }
}
