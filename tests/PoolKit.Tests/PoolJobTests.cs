/*
 * Tests what pools do over time: lending, taking resources back, background preparation, repair
 * substitution, giving up, creation on empty, minimum-count upkeep, idle eviction and disposal.
 * The helper strategies record each creation in _created and each prepared resource in _prepared.
 * xUnit builds a new instance per test, so both records start empty. Much of the work runs on
 * other threads, so assertions poll through Wait instead of checking at once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PoolKit;
using Xunit;

namespace PoolKit.Tests
{
    public class PoolJobTests
    {
        private int _created;
        /// <summary>
        /// A concurrent queue, because preparation runs on a background thread while the test reads
        /// the queue.
        /// </summary>
        private readonly ConcurrentQueue<object> _prepared = new ConcurrentQueue<object>();

        private ResourceCreationFunction<object> Creation()
        {
            // The increment is atomic because creation can also run in the background, for
            // instance when a minimum count is being refilled.
            return new ResourceCreationFunction<object>(() => { Interlocked.Increment(ref _created); return new object(); }, ThreadingContract.Singlethreaded);
        }

        private ReusePreparationFunction<object> Preparation()
        {
            return new ReusePreparationFunction<object>(r => _prepared.Enqueue(r), ThreadingContract.Singlethreaded);
        }

        private static RepairFunction<object> Repair(Func<object, object> repair)
        {
            return new RepairFunction<object>(repair, ThreadingContract.Singlethreaded);
        }

        private Pool<object> StaticPool(params object[] resources)
        {
            // An identity repair keeps every broken resource as it is.
            return Pools.CreateStaticPoolToleratingStarvation(resources, Preparation(), Repair(r => r), Creation());
        }

        [Fact]
        public void StaticPoolToleratingStarvation_CreatesWhenEmpty_AndDropsCreatedOnReturn()
        {
            var given = new object();
            using (var pool = StaticPool(given))
            {
                Assert.Same(given, pool.Lend());
                var created = pool.Lend();
                Assert.NotSame(given, created);
                Assert.Equal(1, _created);

                pool.AcceptBack(created);
                // The created resource was dropped without being prepared.
                Assert.Empty(_prepared);
                // A created resource is not the wrapped pool's: returning it again is refused there.
                Assert.Throws<CannotAcceptResourceException>(() => pool.AcceptBack(created));
                pool.AcceptBack(given);
                // The given resource comes back only after background preparation. Until then each
                // lend creates a fresh object, which is kept out.
                Assert.True(Wait.LendUntil(pool, given));
                // The dropped resource never returns, so this lend gets another object.
                Assert.NotSame(created, pool.Lend());
            }
        }

        [Fact]
        public void AcceptBack_PreparesInBackground_ThenLendsTheSameResourceAgain()
        {
            var given = new object();
            using (var pool = StaticPool(given))
            {
                var lent = pool.Lend();
                pool.AcceptBack(lent);

                Assert.True(Wait.LendUntil(pool, lent));
                Assert.Equal(new[] { lent }, _prepared);
            }
        }

        [Fact]
        public void AcceptBackBroken_PreparesTheRepaired_AndPoolsASubstituteInItsPlace()
        {
            object kept = new object(), replaced = new object(), substitute = new object();
            using (var pool = Pools.CreateStaticPoolToleratingStarvation(new[] { kept, replaced }, Preparation(), Repair(r => r == kept ? kept : substitute), Creation()))
            {
                pool.Lend();
                pool.Lend();
                pool.AcceptBackBroken(kept);
                pool.AcceptBackBroken(replaced);

                Assert.True(Wait.LendUntil(pool, kept, substitute));
                Assert.Equal(new[] { kept }, _prepared);
            }
        }

        [Fact]
        public void GiveUp_HandsAPooledResourceOutForKeeps()
        {
            var given = new object();
            using (var pool = StaticPool(given))
            {
                Assert.Same(given, pool.GiveUp());
                Assert.Throws<CannotAcceptResourceException>(() => pool.AcceptBack(given));
                // The only resource was given up, so nothing is left to give.
                Assert.Throws<CannotGiveUpResourceException>(() => pool.GiveUp());
            }
        }

        [Fact]
        public void DynamicPool_CreatesWhenEmpty_AndTakesCreatedResourcesBack()
        {
            var given = new object();
            // A minimum of zero and an hour of idle time keep the refill and eviction work out of
            // the way.
            using (var pool = Pools.CreateDynamicPool(new[] { given }, Preparation(), Repair(r => r), Creation(), 0, TimeSpan.FromHours(1)))
            {
                Assert.Same(given, pool.Lend());
                var created = pool.Lend();
                Assert.NotSame(given, created);
                Assert.Equal(1, _created);

                pool.AcceptBack(created);
                // Unlike the static pool, the dynamic pool keeps a created resource that comes
                // back.
                Assert.True(Wait.LendUntil(pool, created));
            }
        }

        [Fact]
        public void DynamicPool_KeepsTheMinimumCountInTheBackground()
        {
            using (var pool = Pools.CreateDynamicPool(new object[0], Preparation(), Repair(r => r), Creation(), 3, TimeSpan.FromHours(1)))
            {
                // With nothing given, all three creations come from the background refill to the
                // minimum.
                Assert.True(Wait.Until(() => Volatile.Read(ref _created) == 3));
                pool.Lend();
                pool.Lend();
                pool.Lend();
                // The pool was never empty, so every creation is the enforcer's refill to three pooled.
                Assert.True(Wait.Until(() => Volatile.Read(ref _created) == 6));
            }
        }

        [Fact]
        public void DynamicPool_EvictsIdleResourcesDownToMinimumPlusOne()
        {
            WeakReference[] given;
            // Resources idle longer than 50 ms are evicted. With a minimum of zero, one resource
            // is left.
            using (var pool = DynamicPoolOfThreeEvictingAfter(TimeSpan.FromMilliseconds(50), out given))
            {
                // An evicted resource is no longer referenced by the pool.
                Assert.True(Wait.Until(() => { GC.Collect(); GC.WaitForPendingFinalizers(); return given.Count(r => r.IsAlive) == 1; }));

                var survivor = given.Single(r => r.IsAlive).Target;
                Assert.Same(survivor, pool.Lend());
                // The survivor is lent without a creation. The next lend finds the pool empty and
                // creates.
                Assert.Equal(0, _created);
                pool.Lend();
                Assert.Equal(1, _created);
            }
        }

        /// <summary>
        /// The strong array lives only in this separate frame, so the test method holds weak
        /// references alone and evicted resources can be collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Pool<object> DynamicPoolOfThreeEvictingAfter(TimeSpan idleTime, out WeakReference[] given)
        {
            var resources = new[] { new object(), new object(), new object() };
            given = resources.Select(r => new WeakReference(r)).ToArray();
            return Pools.CreateDynamicPool(resources, Preparation(), Repair(r => r), Creation(), 0, idleTime);
        }

        [Fact]
        public void Dispose_WaitsForQueuedPreparation_ThenRefusesEveryCall()
        {
            var given = new object();
            // The slow preparation is still queued or running when Dispose is called, so the later
            // assertion shows that Dispose waited for it.
            var preparation = new ReusePreparationFunction<object>(r => { Thread.Sleep(200); _prepared.Enqueue(r); }, ThreadingContract.Singlethreaded);
            var pool = Pools.CreateDynamicPool(new[] { given }, preparation, Repair(r => r), Creation(), 0, TimeSpan.FromHours(1));
            pool.AcceptBack(pool.Lend());

            pool.Dispose();

            Assert.Equal(new[] { given }, _prepared);
            Assert.Throws<ObjectDisposedException>(() => pool.Lend());
            Assert.Throws<ObjectDisposedException>(() => pool.GiveUp());
            Assert.Throws<ObjectDisposedException>(() => pool.AcceptBack(given));
            Assert.Throws<ObjectDisposedException>(() => pool.AcceptBackBroken(given));
            // A second Dispose does not throw.
            pool.Dispose();
        }
    }
}
