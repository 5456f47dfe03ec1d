/*
 * Picks one pooled entry uniformly at random from a non-empty read-only collection.
 */
using System;
using System.Collections.ObjectModel;

namespace PoolKit
{
    internal class RandomResourceSelectionStrategy<TResource> : ResourceSelectionStrategy<TResource> where TResource : class
    {
        public override Pooled<TResource> Select(ReadOnlyCollection<Pooled<TResource>> collection)
        {
            ThrowIfCollectionIsEmpty(collection);

            // Next(Count) returns 0 to Count-1; with 3 entries the index is 0, 1 or 2.
            return collection[_random.Next(collection.Count)];
        }

        /// <summary>
        /// Seeded from the current UTC tick count cast to int.
        /// </summary>
        private readonly Random _random = new Random((int)DateTime.UtcNow.Ticks);
    }
}
