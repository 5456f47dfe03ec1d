using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PoolKit;

namespace PoolKit.Tests
{
    /// <summary>
    /// Bounded polls for effects of the pools' background work.
    /// </summary>
    internal static class Wait
    {
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(5);

        public static bool Until(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed > Limit) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Lends until each of <paramref name="wanted"/> has come out; the other resources lent meanwhile are kept out.
        /// </summary>
        public static bool LendUntil<TResource>(Pool<TResource> pool, params TResource[] wanted) where TResource : class
        {
            var missing = new List<TResource>(wanted);
            return Until(() =>
            {
                var lent = pool.Lend();
                missing.RemoveAll(r => ReferenceEquals(r, lent));
                return missing.Count == 0;
            });
        }
    }
}
