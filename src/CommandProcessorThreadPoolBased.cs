/*
 * Runs commands on the .NET thread pool, either right away, when a wait handle signals, or after a
 * delay. A delay is a wait on a handle that never signals, so the wait's timeout fires the
 * command. A state lock serializes enqueueing, registering and disposal. Pending wait
 * registrations sit in a set so that Dispose can cancel them. A counter of queued work items lets
 * Dispose block until those items finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PoolKit
{
    internal class CommandProcessorThreadPoolBased : ICommandProcessor
    {
        /// <summary>
        /// Guards _disposed, so no command is enqueued or registered after Dispose has set it.
        /// </summary>
        private readonly object _stateChangeCriticalSection = new object();
        private bool _disposed;
        /// <summary>
        /// Has its own lock because wait callbacks remove their entries from pool threads without
        /// taking the state lock.
        /// </summary>
        private readonly HashSet<RegistrationHandle> _registrationHandles = new HashSet<RegistrationHandle>();
        /// <summary>
        /// Never set, so a wait on it can end only by its timeout. RegisterDelayedCommand relies on
        /// this.
        /// </summary>
        private readonly WaitHandle _neverSignallingHandle = new ManualResetEvent(false);
        /// <summary>
        /// Work items queued through QueueCommandToPool that have not yet finished. Commands run by
        /// registered waits are not counted here.
        /// </summary>
        private int _enqueuedCommandsCount;

        public void EnqueueCommand(Command commandToEnqueue)
        {
            lock(_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                if(commandToEnqueue == null) throw new ArgumentNullException("commandToEnqueue");

                QueueCommandToPool(commandToEnqueue);
            }
        }

        public void RegisterCommandWaitingForHandleSignal(WaitHandle handleToWaitOn, Command commandToRunWhenHandleSignals)
        {
            // A timeout of -1 ms is the thread pool's infinite timeout, so the command runs only
            // when the handle signals.
            RegisterCommandWaitingForHandleSignal(handleToWaitOn, commandToRunWhenHandleSignals, TimeSpan.FromMilliseconds(-1));
        }

        private void RegisterCommandWaitingForHandleSignal(WaitHandle handleToWaitOn, Command commandToRunWhenHandleSignals, TimeSpan maximumTimeToWait)
        {
            lock (_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                if(handleToWaitOn == null) throw new ArgumentNullException("handleToWaitOn");
                if(commandToRunWhenHandleSignals == null) throw new ArgumentNullException("commandToRunWhenHandleSignals");
             
                // The handle goes into the set before the wait is registered, so Dispose can reach
                // it. The RegisteredWaitHandle is attached afterwards.
                var registrationHandle = new RegistrationHandle();
                AddRegistrationHandle(registrationHandle);
                try
                {
                    // With executeOnlyOnce set to true, the callback fires once, on either a
                    // signal or a timeout; timedOut is ignored. For example, a 2-second delay on
                    // the never-signalling handle runs the command after 2 seconds. The Unsafe
                    // variant does not flow the caller's execution context.
                    registrationHandle.SetHandle(ThreadPool.UnsafeRegisterWaitForSingleObject(handleToWaitOn, (parameter, timedOut) =>
                    {
                        try
                        {
                            commandToRunWhenHandleSignals.Execute();
                        }
                        finally
                        {
                            // Runs in finally, so a command that throws is still unregistered and
                            // dropped from the set.
                            registrationHandle.Unregister();
                            RemoveRegistrationHandle(registrationHandle);
                        }
                    }, null, maximumTimeToWait, true));
                }
                catch
                {
                    // Registration failed, so the handle has no wait behind it; drop it before
                    // rethrowing.
                    RemoveRegistrationHandle(registrationHandle);
                    throw;
                }
            }
        }

        public void RegisterDelayedCommand(Command commandToRun, TimeSpan amountOfTimeToWaitBeforeRunningCommand)
        {
            lock(_stateChangeCriticalSection)
            {
                ThrowIfDisposed();
                // Zero is allowed and gives a wait that times out at once, so the command runs
                // without delay.
                if(amountOfTimeToWaitBeforeRunningCommand < TimeSpan.Zero) 
                    throw new ArgumentOutOfRangeException("amountOfTimeToWaitBeforeRunningCommand", Resources.NegativeTimeSpansNotAllowed);

                /*
                 * Yes this is ugly and hackish. The reason we need to do this in lieu of a nice relative timeout that the RegisteredWaitHandle 
                 * pattern can support out of the box is that Silverlight on Windows Phone doesn't support it.
                 */
                RegisterCommandWaitingForHandleSignal(_neverSignallingHandle, commandToRun, amountOfTimeToWaitBeforeRunningCommand);
            }
        }

        private void AddRegistrationHandle(RegistrationHandle registrationHandle)
        {
            lock(_registrationHandles)
            {
                _registrationHandles.Add(registrationHandle);
            }
        }

        private void RemoveRegistrationHandle(RegistrationHandle registrationHandle)
        {
            lock(_registrationHandles)
            {
                _registrationHandles.Remove(registrationHandle);
            }
        }

        private void QueueCommandToPool(Command command)
        {
            // Counted before queueing, so Dispose cannot read zero while the item waits in the
            // pool.
            Interlocked.Increment(ref _enqueuedCommandsCount);
            try
            {
                ThreadPool.UnsafeQueueUserWorkItem(o =>
                    {
                        // The decrement sits in finally, so a command that throws still releases
                        // Dispose's wait.
                        try{command.Execute();}
                        finally{Interlocked.Decrement(ref _enqueuedCommandsCount);}
                    }, null);
            }
            catch(Exception)
            {
                // Queueing threw, so no work item will decrement; undo the increment here.
                Interlocked.Decrement(ref _enqueuedCommandsCount);
                throw;
            }
        }

        private void ThrowIfDisposed()
        {
            if(_disposed) throw new ObjectDisposedException(Resources.CommandProcessorDisposed);
        }

        public void Dispose()
        {
            lock(_stateChangeCriticalSection)
            {
                // A repeated call returns at once and skips the wait for queued work.
                if(_disposed) return;
                
                _disposed = true;
                // The lock order is the state lock, then the set lock. Callbacks take only the set
                // lock.
                lock(_registrationHandles)
                {
                    foreach(RegistrationHandle registrationHandle in _registrationHandles)
                    {
                        registrationHandle.Unregister();
                    }
                    _registrationHandles.Clear();
                }
                // Disposed only after every wait registered on it has been unregistered.
                _neverSignallingHandle.Dispose();
            }
            // Busy-waits in 200 ms steps, outside the state lock, until every queued work item
            // finishes. New work, even from a running command, is refused as disposed meanwhile.
            while (Interlocked.CompareExchange(ref _enqueuedCommandsCount, 0, 0) != 0)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(200));
            }
        }
    }
}
