/*
 * Checks a process-wide slot allocator: auto and fixed reservations, MarkUsed blocking, Initialize
 * setting the start, and distinct slots under concurrent calls.
 */
using System;
using System.Linq;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Xunit;

namespace iFruitAddon2
{
    // The class keeps its state for the whole process, so each test starts above every slot used so far.
    public class ContactSlotBridgeTests
    {
        [Fact]
        public void FirstInitializeSetsStartOutrightAndNegativeValuesCountAsZero()
        {
            // A fresh load of the assembly, where Initialize is surely called first.
            var context = new AssemblyLoadContext(null, isCollectible: true);
            // A collectible context loads a second copy of the assembly, whose static state is
            // untouched by the other tests.
            Type bridge = context.LoadFromAssemblyPath(typeof(ContactSlotBridge).Assembly.Location)
                .GetType(typeof(ContactSlotBridge).FullName);
            // Reflection calls each static method by name on that second copy and converts the
            // result to int.
            int Call(string name, params object[] args) => Convert.ToInt32(bridge.GetMethod(name).Invoke(null, args));

            // Negatives count as 0, so slot 0 is taken and the start is 0; auto yields 1, and
            // fixed -2 asks for 0, passes taken 0 and 1, and yields 2.
            Call("MarkUsed", -1);
            Call("Initialize", -7);
            Assert.Equal(1, Call("ReserveAutoSlot"));
            Assert.Equal(2, Call("ReserveFixedSlot", -2));
            // The later, lower value 4 leaves the start at 10.
            Call("Initialize", 10);
            Call("Initialize", 4);
            Assert.Equal(10, Call("ReserveAutoSlot"));
            context.Unload();
        }

        [Fact]
        public void ReserveAutoSlotTakesTheSlotItHandsOut()
        {
            int slot = ContactSlotBridge.ReserveAutoSlot();
            Assert.Equal(slot + 1, ContactSlotBridge.ReserveAutoSlot());
            // Asking for an already taken slot moves up to the next free one.
            Assert.Equal(slot + 2, ContactSlotBridge.ReserveFixedSlot(slot));
        }

        [Fact]
        public void ReserveFixedSlotMovesUpPastTakenSlotsAndAutoStartsPastIt()
        {
            // Adding 100 lands above every slot handed out so far.
            int slot = ContactSlotBridge.ReserveAutoSlot() + 100;
            Assert.Equal(slot, ContactSlotBridge.ReserveFixedSlot(slot));
            Assert.Equal(slot + 1, ContactSlotBridge.ReserveFixedSlot(slot));
            Assert.Equal(slot + 2, ContactSlotBridge.ReserveAutoSlot());
        }

        [Fact]
        public void MarkUsedKeepsTheSlotFromBothReservations()
        {
            int slot = ContactSlotBridge.ReserveAutoSlot() + 100;
            ContactSlotBridge.MarkUsed(slot);
            Assert.Equal(slot + 1, ContactSlotBridge.ReserveAutoSlot());
            Assert.Equal(slot + 2, ContactSlotBridge.ReserveFixedSlot(slot));
        }

        [Fact]
        public void ThreadsReservingAtOnceGetDistinctSlots()
        {
            // Four long-running tasks each reserve 200000 slots at once; any duplicate would
            // shrink the distinct count.
            Task<int[]>[] threads = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
                Enumerable.Range(0, 200000).Select(i => ContactSlotBridge.ReserveAutoSlot()).ToArray(),
                TaskCreationOptions.LongRunning)).ToArray();
            int[] slots = threads.SelectMany(thread => thread.Result).ToArray();
            Assert.Equal(slots.Length, slots.Distinct().Count());
        }
    }
}
