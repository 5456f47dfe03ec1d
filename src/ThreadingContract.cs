namespace PoolKit
{
    /// <summary>
    /// Represents two guarantees against either a set of strategy objects or <seealso cref="Pool{TResource}"/>s.
    /// </summary>
    public enum ThreadingContract
    {
        /// <summary>
        /// The strategy-instances of all occurrences of this contract may not be called concurrently. This must stand regardless of its placement in the hierarchy.
        /// </summary>
        Singlethreaded = 0,

        /// <summary>
        /// The strategy-instances of all occurrences of this contract is safe to be called concurrently. This must stand regardless of its placement in the hierarchy.
        /// </summary>
        Multithreaded = 1
    }
}
