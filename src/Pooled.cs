using System;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace PoolKit
{
	/// <summary>
	/// A wrapper class for resources contained in a pool.
	/// </summary>
	/// <remarks>
	/// Internal usage allows other things (like time since last usage) to be attached to the wrapper.
	/// </remarks>
	internal class Pooled<TResource> where TResource : class
	{
		private readonly TResource _resource;
		public Pooled(TResource resource)
		{
			if (resource == null) throw new ArgumentNullException("resource");

			_resource = resource;
		}

		/// <summary>
		/// Gets wrapped resource.
		/// </summary>
		public TResource Resource
		{
			get { return _resource; }
		}

		/// <summary>
		/// Determines whether two <see cref="Pooled{TResource}"/> objects are equal.
		/// </summary>
		/// <remarks>
		/// Equality between pooled resources only considers whether the wrapped resources are equal,
		/// because that is what matters. It is not this type that is cared for, but what it contains.
		/// </remarks>
		public override bool Equals(object obj)
		{
			var pooled = obj as Pooled<TResource>;
			if (pooled == null) return false;

			// Compares by reference, so two equal-valued but distinct resources are kept as
			// separate entries.
			return ReferenceEquals(_resource, pooled.Resource);
		}

		/// <summary>
		/// Gets hash code.
		/// </summary>
		/// <remarks>
		/// Allows the collection of resources to be held in hash-based collections. 
		/// </remarks>
		public override int GetHashCode()
		{
			// Uses the identity hash to match the reference equality above, ignoring any
			// GetHashCode override on the resource.
			return RuntimeHelpers.GetHashCode(_resource);
		}

		/// <summary>
		/// Gets a string representing the resource wrapped by the pooled entity.
		/// </summary>
		/// <returns>A string representing the resource.</returns>
		public override string ToString()
		{
			var resource = Resource;
			return resource.ToString();
		}
	}
}
