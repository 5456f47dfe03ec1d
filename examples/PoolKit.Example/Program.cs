/*
 * Runs both pool factories over Connection objects and prints each step. The creation, preparation
 * and repair functions are shared by both pools, and their own output interleaves with Main's.
 */
using System;
using System.Threading;
using PoolKit;

namespace PoolKit.Example
{
    internal class Connection
    {
        private static int _created;
        /// <summary>
        /// The counter is static, so ids follow construction order across both pools: the two
        /// connections given to the first pool get 1 and 2.
        /// </summary>
        public readonly int Id = Interlocked.Increment(ref _created);
        public override string ToString() { return "connection #" + Id; }
    }

    internal static class Program
    {
        private static void Main()
        {
            var creation = new ResourceCreationFunction<Connection>(() => new Connection(), ThreadingContract.Singlethreaded);
            var preparation = new ReusePreparationFunction<Connection>(c => Console.WriteLine("  prepared " + c + " for reuse"), ThreadingContract.Singlethreaded);
            // Repair never returns the broken connection; it builds a new one, and the pool keeps
            // that in the broken one's place.
            var repair = new RepairFunction<Connection>(c => { var substitute = new Connection(); Console.WriteLine("  replaced broken " + c + " with " + substitute); return substitute; }, ThreadingContract.Singlethreaded);

            Console.WriteLine("Static pool tolerating starvation, two pooled resources:");
            using (var pool = Pools.CreateStaticPoolToleratingStarvation(new[] { new Connection(), new Connection() }, preparation, repair, creation))
            {
                // Giving one up leaves a single pooled connection. The first Lend takes it, and
                // the second finds the pool empty and falls back to the creation function.
                Console.WriteLine("gave up " + pool.GiveUp() + " for keeps");
                var pooled = pool.Lend();
                Console.WriteLine("lent " + pooled);
                var created = pool.Lend();
                Console.WriteLine("pool empty, lent newly created " + created);
                pool.AcceptBack(created);
                Console.WriteLine("accepted back " + created + " (dropped, it was created)");
                pool.AcceptBackBroken(pooled);
                Console.WriteLine("accepted back broken " + pooled);
            }

            Console.WriteLine("Dynamic pool, minimum of two resources:");
            // Only two connections are given, so at least one of the three lends below must get a
            // newly created connection.
            using (var pool = Pools.CreateDynamicPool(new[] { new Connection(), new Connection() }, preparation, repair, creation, 2, TimeSpan.FromMinutes(1)))
            {
                var first = pool.Lend();
                var second = pool.Lend();
                var third = pool.Lend();
                Console.WriteLine("lent " + first + ", " + second + " and " + third);
                pool.AcceptBack(first);
                Console.WriteLine("accepted back " + first);
                pool.AcceptBackBroken(second);
                Console.WriteLine("accepted back broken " + second);
                pool.AcceptBack(third);
                Console.WriteLine("accepted back " + third);
            }
            // Disposal happened when each using block ended; the tests show Dispose waits for
            // queued preparation.
            Console.WriteLine("pools disposed");
        }
    }
}
