/*
 * Holds a thread-pool wait registration that may be set after callers already want to unregister
 * it. The unregister calls block until SetHandle supplies the handle.
 */
using System.Threading;

namespace PoolKit
{
	internal class RegistrationHandle
	{
		public void SetHandle(RegisteredWaitHandle handle)
		{
			// Waitable accepts one value only, so a second SetHandle throws.
			_handle.Initialize(handle);
		}

		public void Unregister()
		{
			UnregisterInternal(null);
		}

		public void Unregister(WaitHandle waitHandleSetWhenWaitReturnsOrUnregisters)
		{
			if (waitHandleSetWhenWaitReturnsOrUnregisters == null) throw new System.ArgumentNullException("waitHandleSetWhenWaitReturnsOrUnregisters");

			UnregisterInternal(waitHandleSetWhenWaitReturnsOrUnregisters);
		}

		private void UnregisterInternal(WaitHandle handleSignalingUnregistrationOrCompletion)
		{
			RegisteredWaitHandle registeredWaitHandle = _handle.WaitUntilValueIsSet();
			registeredWaitHandle.Unregister(handleSignalingUnregistrationOrCompletion);
			if (handleSignalingUnregistrationOrCompletion != null)
			{
				// Blocks until the handle is signalled, which happens after unregistration
				// succeeds and any running callback completes.
				handleSignalingUnregistrationOrCompletion.WaitOne();
			}
		}

		private readonly Waitable<RegisteredWaitHandle> _handle = new Waitable<RegisteredWaitHandle>();
	}
}
