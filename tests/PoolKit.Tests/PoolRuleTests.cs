/*
 * Tests the rules enforced by the pools and their parts. These cover argument checks in the
 * factories, refused returns, creation failures and how each pool reports them, and the
 * collection's duplicate and eviction rules. They also cover commands wrapping strategy failures,
 * stopping and restarting the eviction manager and minimum-count enforcer, processor disposal, and
 * ToThreadSafe. Several tests drive ResourceCollection, commands and processors directly instead
 * of going through Pools. Cross-thread ordering relies on ManualResetEventSlim signals and joins
 * with timeouts, so a hang fails the test instead of stalling it.
 */
using System;
using System.Linq;
using System.Threading;
using PoolKit;
using PoolKit.Commands;
using PoolKit.Strategies.Creation;
using PoolKit.Strategies.Repairing;
using PoolKit.Strategies.ReusePreparation;
using Xunit;

namespace PoolKit.Tests
{
    public class PoolRuleTests
    {
        private static readonly ReusePreparationStrategy<object> NoPreparation = new ReusePreparationStrategyEmpty<object>();
        private static readonly RepairStrategy<object> NoRepair = new RepairStrategyNotSupportingRepairs<object>();
        private static readonly ResourceCreationStrategy<object> NewObjects = new ResourceCreationFunction<object>(() => new object(), ThreadingContract.Multithreaded);

        [Fact]
        public void Factories_RejectMissingArgumentsAndBadResources()
        {
            // An empty resource list is accepted, so each call below nulls exactly one argument.
            var none = new object[0];
            Assert.Throws<ArgumentNullException>(() => Pools.CreateStaticPoolToleratingStarvation(null, NoPreparation, NoRepair, NewObjects));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateStaticPoolToleratingStarvation(none, null, NoRepair, NewObjects));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateStaticPoolToleratingStarvation(none, NoPreparation, null, NewObjects));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateStaticPoolToleratingStarvation(none, NoPreparation, NoRepair, null));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateDynamicPool(null, NoPreparation, NoRepair, NewObjects, 0, TimeSpan.Zero));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateDynamicPool(none, null, NoRepair, NewObjects, 0, TimeSpan.Zero));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateDynamicPool(none, NoPreparation, null, NewObjects, 0, TimeSpan.Zero));
            Assert.Throws<ArgumentNullException>(() => Pools.CreateDynamicPool(none, NoPreparation, NoRepair, null, 0, TimeSpan.Zero));
            // A negative minimum count or a negative idle time is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => Pools.CreateDynamicPool(none, NoPreparation, NoRepair, NewObjects, -1, TimeSpan.Zero));
            Assert.Throws<ArgumentOutOfRangeException>(() => Pools.CreateDynamicPool(none, NoPreparation, NoRepair, NewObjects, 0, TimeSpan.FromTicks(-1)));

            var resource = new object();
            // A null entry, or the same instance twice, makes the resource list invalid.
            Assert.Throws<ArgumentException>(() => Pools.CreateStaticPoolToleratingStarvation(new[] { resource, null }, NoPreparation, NoRepair, NewObjects));
            Assert.Throws<ArgumentException>(() => Pools.CreateDynamicPool(new[] { resource, resource }, NoPreparation, NoRepair, NewObjects, 0, TimeSpan.Zero));
        }

        [Fact]
        public void AcceptBack_RefusesASecondReturnAndResourcesNeverLent()
        {
            using (var pool = Pools.CreateStaticPoolToleratingStarvation(new[] { new object() }, NoPreparation, NoRepair, NewObjects))
            {
                var lent = pool.Lend();
                pool.AcceptBack(lent);
                // Once a resource is back, a second return is refused, whether as healthy or
                // broken.
                Assert.Throws<CannotAcceptResourceException>(() => pool.AcceptBack(lent));
                Assert.Throws<CannotAcceptResourceException>(() => pool.AcceptBackBroken(lent));
                Assert.Throws<CannotAcceptResourceException>(() => pool.AcceptBack(new object()));
            }
        }

        [Fact]
        public void StaticPool_FailingCreationStrategy_ThrowsFailedToConstructResource()
        {
            // Each tuple holds a creation function, the number of lends that must succeed first,
            // and the expected tail of the message. A null result leaves nothing after "Result ".
            var failures = new[]
            {
                Tuple.Create<Func<string>, int, string>(() => null, 0, "Result ."),
                Tuple.Create<Func<string>, int, string>(() => { throw new InvalidOperationException("broken factory"); }, 0, "Exception broken factory."),
                // The second creation returns the instance the first one lent.
                Tuple.Create<Func<string>, int, string>(() => "same instance", 1, "Result same instance."),
            };
            foreach (var failure in failures)
            {
                var creation = new ResourceCreationFunction<string>(failure.Item1, ThreadingContract.Singlethreaded);
                using (var pool = Pools.CreateStaticPoolToleratingStarvation(new string[0], new ReusePreparationStrategyEmpty<string>(), new RepairStrategyNotSupportingRepairs<string>(), creation))
                {
                    // For the string literal, the first lend creates and succeeds. The second
                    // creation returns the same interned instance, which is already lent.
                    for (int i = 0; i < failure.Item2; i++) pool.Lend();
                    var exception = Assert.Throws<FailedToConstructResourceException>(() => pool.Lend());
                    // The message starts with the strategy's own ToString.
                    Assert.Contains("Strategy " + creation + ", " + failure.Item3, exception.Message);
                }
            }
        }

        [Fact]
        public void DynamicPool_FailingCreationStrategy_ThrowsCannotLendResource()
        {
            // The same failures that the static pool reports as FailedToConstructResourceException
            // come out of the dynamic pool as CannotLendResourceException.
            var failing = new Func<object>[] { () => { throw new InvalidOperationException(); }, () => null };
            foreach (var create in failing)
            {
                using (var pool = Pools.CreateDynamicPool(new object[0], NoPreparation, NoRepair, new ResourceCreationFunction<object>(create, ThreadingContract.Singlethreaded), 0, TimeSpan.FromHours(1)))
                {
                    Assert.Throws<CannotLendResourceException>(() => pool.Lend());
                }
            }

            var same = new object();
            using (var pool = Pools.CreateDynamicPool(new object[0], NoPreparation, NoRepair, new ResourceCreationFunction<object>(() => same, ThreadingContract.Singlethreaded), 0, TimeSpan.FromHours(1)))
            {
                Assert.Same(same, pool.Lend());
                // The second creation returns the object already out on loan, so the lend is
                // refused.
                Assert.Throws<CannotLendResourceException>(() => pool.Lend());
            }
        }

        [Fact]
        public void ResourceCollection_RefusesDuplicatesAndEvictingLentResources()
        {
            object lent, pooled;
            var collection = CollectionWithOneLentAndOnePooled(out lent, out pooled);

            // Adding a resource already in the collection is refused, whether it is pooled or
            // lent.
            Assert.Throws<CannotAddResourceException>(() => collection.Add(pooled));
            Assert.Throws<CannotAddResourceException>(() => collection.Add(lent));
            Assert.Throws<ReplacingResourceProducesDuplicateException>(() => collection.AcceptSubstitution(lent, pooled));
            // A lent resource cannot be evicted; TryEvict reports this with false instead of
            // throwing.
            Assert.False(collection.TryEvict(lent));
            // The refused substitution left the original out on loan, so it can still come back.
            collection.AcceptBack(lent);
            Assert.True(collection.TryEvict(lent));
            Assert.Equal(1, collection.Count);
        }

        /// <summary>
        /// Takes both resources and returns only the second, leaving one lent and one pooled.
        /// </summary>
        private static ResourceCollection<object> CollectionWithOneLentAndOnePooled(out object lent, out object pooled)
        {
            var collection = new ResourceCollection<object>(new[] { new object(), new object() });
            Assert.True(collection.TryTake(out lent));
            Assert.True(collection.TryTake(out pooled));
            collection.AcceptBack(pooled);
            return collection;
        }

        [Fact]
        public void Commands_WrapFailingStrategies()
        {
            object lent, pooled;
            var collection = CollectionWithOneLentAndOnePooled(out lent, out pooled);
            var failingPreparation = new ReusePreparationFunction<object>(r => { throw new InvalidOperationException(); }, ThreadingContract.Singlethreaded);

            // The first two commands wrap the strategy's failure. With no repair support, the
            // repair step fails before preparation is reached.
            Assert.Throws<FailedToPrepareResourceForReuseException>(() => new PrepareForReuseCommand<object>(failingPreparation, collection, lent).Execute());
            Assert.Throws<FailedToRepairResourceException>(() => new RepairAndPrepareForReuseCommand<object>(NoPreparation, collection, lent, NoRepair).Execute());
            var keepingRepair = new RepairFunction<object>(r => r, ThreadingContract.Singlethreaded);
            // The repair succeeds here, so the failure comes from the preparation step.
            Assert.Throws<FailedToPrepareResourceForReuseException>(() => new RepairAndPrepareForReuseCommand<object>(failingPreparation, collection, lent, keepingRepair).Execute());
            var duplicatingRepair = new RepairFunction<object>(r => pooled, ThreadingContract.Singlethreaded);
            // The repair returns the resource already pooled, so the substitution would make a
            // duplicate.
            Assert.Throws<ReplacingResourceProducesDuplicateException>(() => new RepairAndPrepareForReuseCommand<object>(NoPreparation, collection, lent, duplicatingRepair).Execute());
        }

        [Fact]
        public void EvictionManager_Stop_WaitsForASchedulingUnderWay()
        {
            var pooled = new object();
            // The collection starts with one resource and the manager's minimum is 1, so adding a
            // second one puts the count above the minimum.
            var collection = new ResourceCollectionUsageTracking<object>(new ResourceCollection<object>(new[] { pooled }), new[] { pooled }, new StopwatchFactory());
            var processor = new ProcessorBlockingDelayedRegistrations();
            var manager = new ResourceEvictionManager<object>(processor, collection, TimeSpan.FromHours(1), 1);
            manager.Start();

            // The count rises above the minimum, so the adding thread schedules an eviction and blocks in the registration.
            var adder = new Thread(() => collection.Add(new object()));
            var stopper = new Thread(manager.Stop);
            try
            {
                adder.Start();
                // Waiting here makes sure the registration is under way before Stop is called.
                Assert.True(processor.Entered.Wait(TimeSpan.FromSeconds(5)));
                stopper.Start();
                // Stop must still be blocked after 500 ms, because a scheduling is in progress.
                Assert.False(stopper.Join(TimeSpan.FromMilliseconds(500)));
            }
            finally
            {
                // Released in finally so that neither thread hangs if an assertion above fails.
                processor.Release.Set();
            }
            Assert.True(stopper.Join(TimeSpan.FromSeconds(5)));
            Assert.True(adder.Join(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void MinimumCountEnforcer_FillsAgainAfterStopAndStart()
        {
            var collection = new ResourceCollection<object>(new[] { new object() });
            using (var processor = new CommandProcessorThreadPoolBased())
            using (var enforcer = new CollectionMinimumCountEnforcer<object>(collection, processor, 3, NewObjects, 1))
            {
                // The enforcer refills the collection from one resource to the minimum of three.
                enforcer.Start();
                Assert.True(Wait.Until(() => collection.Count == 3));
                enforcer.Stop();
                object taken;
                // A resource is taken while the enforcer is stopped. The restarted enforcer must
                // then refill in the background.
                Assert.True(collection.TryTake(out taken));
                enforcer.Start();
                Assert.True(Wait.Until(() => collection.Count == 3));
            }
        }

        [Fact]
        public void CommandProcessor_Dispose_RefusesWorkFromARunningCommand()
        {
            var processor = new CommandProcessorThreadPoolBased();
            var go = new ManualResetEventSlim();
            var refused = false;
            // The command blocks until go is set, then tries to enqueue more work while the
            // processor is being disposed.
            processor.EnqueueCommand(new ActionCommand(() =>
            {
                go.Wait(TimeSpan.FromSeconds(5));
                try { processor.EnqueueCommand(new DummyCommand()); }
                catch (ObjectDisposedException) { refused = true; }
            }));
            // A background thread, so a hanging Dispose cannot keep the test process alive.
            var disposer = new Thread(processor.Dispose) { IsBackground = true };
            disposer.Start();
            // Dispose sleeps while it waits for the running command to finish.
            Assert.True(Wait.Until(() => (disposer.ThreadState & ThreadState.WaitSleepJoin) != 0));
            go.Set();
            Assert.True(disposer.Join(TimeSpan.FromSeconds(5)));
            // Enqueueing from inside a running command during disposal throws
            // ObjectDisposedException.
            Assert.True(refused);
        }

        private class ProcessorBlockingDelayedRegistrations : ICommandProcessor
        {
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public void RegisterDelayedCommand(Command commandToRun, TimeSpan amountOfTimeToWaitBeforeRunningCommand)
            {
                Entered.Set();
                Release.Wait(TimeSpan.FromSeconds(5));
            }

            public void EnqueueCommand(Command commandToEnqueue) { throw new NotSupportedException(); }
            public void RegisterCommandWaitingForHandleSignal(WaitHandle handleToWaitOn, Command commandToRunWhenHandleSignals) { throw new NotSupportedException(); }
            public void Dispose() { }
        }

        [Fact]
        public void ToThreadSafe_SerialisesSinglethreadedStrategies_AndKeepsMultithreadedOnes()
        {
            int running = 0, overlaps = 0;
            // Counts callers running at once. An overlap is recorded whenever a second caller
            // enters while one is still inside, and the sleep widens that window.
            Func<object, object> work = r =>
            {
                if (Interlocked.Increment(ref running) > 1) Interlocked.Increment(ref overlaps);
                Thread.Sleep(20);
                Interlocked.Decrement(ref running);
                return r;
            };
            var creation = new ResourceCreationFunction<object>(() => work(null), ThreadingContract.Singlethreaded).ToThreadSafe();
            var preparation = new ReusePreparationFunction<object>(r => work(r), ThreadingContract.Singlethreaded).ToThreadSafe();
            var repair = new RepairFunction<object>(work, ThreadingContract.Singlethreaded).ToThreadSafe();
            var calls = new Action[] { () => creation.Create(), () => preparation.PrepareForReuse(null), () => repair.Repair(null) };
            foreach (var call in calls)
            {
                // Four threads each call twice, so each wrapped strategy gets eight calls that
                // would overlap if they were not serialised.
                var threads = Enumerable.Range(0, 4).Select(i => new Thread(() => { call(); call(); })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
            }
            Assert.Equal(0, overlaps);
            // The wrapper reports itself as Multithreaded.
            Assert.Equal(ThreadingContract.Multithreaded, creation.ThreadingContract);

            // Strategies that ToThreadSafe returns as they are cannot be wrapped directly either:
            // each wrapper constructor below throws ArgumentException.
            Assert.Same(NewObjects, NewObjects.ToThreadSafe());
            Assert.Same(NoPreparation, NoPreparation.ToThreadSafe());
            Assert.Same(NoRepair, NoRepair.ToThreadSafe());
            Assert.Throws<ArgumentException>(() => new ResourceCreationStrategyThreadSafe<object>(NewObjects));
            Assert.Throws<ArgumentException>(() => new ReusePreparationStrategyThreadSafe<object>(NoPreparation));
            Assert.Throws<ArgumentException>(() => new RepairStrategyThreadSafe<object>(NoRepair));
        }
    }
}
