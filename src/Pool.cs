using System;
using System.Diagnostics.Contracts;

namespace PoolKit
{
	/// <summary>
	/// The parent class for all pools.
	/// A pool is a collection of reusable resources of a specified type.
	/// Pool instances manage the life-cycle of the resources they contain.
	/// </summary>
	/// <typeparam name="TResource">The type of resource to be contained by a <see cref="Pool{TResource}"/>.</typeparam>
	/// <remarks>
	/// A <see cref="Pool{TResource}"/> provides a way to reuse resource objects 
	/// without the need for creating and destroying those objects every uuse.
	/// It does this while taking into account all the usual pool concerns:
	/// <list type="bullet">
	/// <item>
	/// The pool always maintains a predefined minimum number of resources, regardless of
	/// whether any of the contained resource objects are being used.
	/// This way new resources are not created every time a user requests a new resource,
	/// which can save a lot of time in applications where resources take long to create
	/// (e.g.: database connections).
	/// By default this minimum is zero (no resources to be maintained).
	/// </item>
	/// <item>
	/// The pool may impose a maximum number of resources that it can hand out.
	/// This is the maximum size it can grow to, counting both resources that are being used
	/// and resources that are sitting in the pool, waiting for new usage.
	/// This maximum is applicable only for dynamically-growing pools,
	/// because static pools already have a fixed number of resources.
	/// <para>
	/// The concept of a fixed size pool is important for servers that do not want to grow
	/// and consume more and more memory as requests for resources come in.
	/// It allows a server (e.g.: Web server) to serve only a known maximum number of requests concurrently.
	/// When there are no more resources available, the server returns a failure to users and lets them retry-later.
	/// </para>
	/// </item>
	/// <item>
	/// The pool may employ a strategy to ensure that unused resources get thrown away
	/// from the pool and a more effective number of resources is used to serve requests.
	/// This becomes important for the same reason as having a limited number of resources -
	/// preserving server resources (memory is the usual candidate).
	/// <para>
	/// A resource is determined to have been idle, if its last use occurred a while ago.
	/// After a period of time, actual resources get terminated, so do pooled objets referring to them.
	/// This still leaves the pool with the minimum number of resources, so new requests are not significantly impacted.
	/// </para>
	/// </item>
	/// <item>
	/// The pool may employ a strategy to handle broken resources.
	/// A resource is broken when its usage by the user gets aborted which usually prevents the resource
	/// from being reused by requesters.
	/// Handling can come in the form of:
	/// <list type="bullet">
	/// <item>
	/// Attempt to repair the contaminated resource at hand via the specified <see cref="RepairStrategy{TResource}"/>.
	/// Example: finish processing a partially consumed request stream.<br/>
	/// If unable to restore the resource, then completely remove it from the pool.
	/// </item>
	/// <item>
	/// Silently and completely discard the poisoned resource.
	/// </item>
	/// </list>
	/// </item>
	/// <item>
	/// The pool may let the client know extra information about operations happening, through
	/// exposed events. Example: "A resource is about to be lent out, a resource has been repaired, 
	/// a faulty resource discovered, etc.".
	/// </item>
	/// </list>
	/// </remarks>
	public abstract class Pool<TResource> : IDisposable
		where TResource : class
	{
		/// <summary>
		/// Retrieves a resource for use by the client.
		/// </summary>
		/// <returns>A resource ready for use.</returns>
		/// <exception cref="PoolEmptyException">
		/// Thrown when no resource is available and no new one can be created to serve in its place.
		/// </exception>
		public abstract TResource Lend();

		/// <summary>
		/// Reserves the right to take exclusively the next resource coming back to the pool.
		/// </summary>
		/// <returns>The resource to be given out next.</returns>
		public abstract TResource GiveUp();

		/// <summary>
		/// Tries to retrieve a resource instance from the pool for use by client.
		/// </summary>
		/// <param name="resource">Resource to take out.</param>
		/// <returns><c>true</c> if a resource could be taken from the pool; <c>false</c> if no resource was available.</returns>
		/// <remarks>
		/// Thread-safety guaranteed through implementing class.
		/// </remarks>
		internal abstract bool TryLend(out TResource resource);

		/// <summary>
		/// Accepts a resource back into the pool.
		/// The pool will decide whether the resource should be kept in a reusable state or whether it should be discarded.
		/// </summary>
		/// <param name="resource">The resource that is being returned to the pool.</param>
		/// <remarks>
		/// If returned resource is relevell to the pool, the operation fails silently. No resource is added to the pool.
		/// </remarks>
		public abstract void AcceptBack(TResource resource);

		/// <summary>
		/// Accepts a contaminated resource back into the pool.
		/// The pool will decide whether the resource should be repaired or whether it should be discarded.
		/// </summary>
		/// <param name="resource">The contaminated resource to be repaired or discarded</param>
		/// <remarks>
		/// If returned resource is relevell to the pool, the operation fails silently. No resource is added to the pool.
		/// </remarks>
		public abstract void AcceptBackBroken(TResource resource);

		/// <summary>
		/// Releases the resources being held by the all pool instances.
		/// </summary>
		public abstract void Dispose();
	}
}
