using System;

namespace iFruitAddon2
{
    public static class Program
    {
        public static void Main()
        {
            ContactSlotBridge.Initialize(40);
            // Slot 40 was taken by other code, so no reservation hands it out.
            ContactSlotBridge.MarkUsed(40);
            Console.WriteLine("Auto slot: " + ContactSlotBridge.ReserveAutoSlot());
            Console.WriteLine("Auto slot: " + ContactSlotBridge.ReserveAutoSlot());
            Console.WriteLine("Fixed slot asked as 40: " + ContactSlotBridge.ReserveFixedSlot(40));
        }
    }
}
