/*
 * A pool that can also take a resource lent elsewhere and register it as lent.
 */
namespace PoolKit
{
    internal abstract class MutablePool<TResource> : Pool<TResource> where TResource : class
    {
        public abstract void RegisterLentResource(TResource resource);
    }
}
