namespace PoolKit
{
    using System;
    using System.Threading;

    /// <summary>
    /// This non-public interface is the command entry point of commands to be executed by the <seealso cref="GenericPool{TResource}"/>.
    /// </summary>
    internal interface ICommandProcessor : IDisposable
    {
        /// <summary>
        /// Enqueues a <seealso cref="Command" />-object to be executed by this <see cref="ICommandProcessor" />.
        /// </summary>
        /// <param name="commandToEnqueue">The <seealso cref="Command" /> to enqueue.</param>
        void EnqueueCommand(Command commandToEnqueue);

        /// <summary>
        /// Register a <see cref="Command" />-object to be executed when a handle given by a wait handle has been activated.
        /// </summary>
        /// <param name="handleToWaitOn">A <seealso cref="WaitHandle" />-object to wait on.</param>
        /// <param name="commandToRunWhenHandleSignals">The <seealso cref="Command" />-object to enqueue for execution when the wait handle has been activated.</param>
        void RegisterCommandWaitingForHandleSignal(WaitHandle handleToWaitOn, Command commandToRunWhenHandleSignals);

        /// <summary>
        /// Registers a <see cref="Command" />-object to be executed after a delay.
        /// </summary>
        /// <param name="commandToRun">The <seealso cref="Command" />-object to execute after a given period of time.</param>
        /// <param name="amountOfTimeToWaitBeforeRunningCommand">The amount of time to wait before running the command. The given period of time may be exceeded by a very short amount of time due to scheduling details.</param>
        void RegisterDelayedCommand(Command commandToRun, TimeSpan amountOfTimeToWaitBeforeRunningCommand);
    }
}
