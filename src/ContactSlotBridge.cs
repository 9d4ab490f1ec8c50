/*
 * Hands out integer contact slot numbers under one lock so that no two reservations share a slot.
 * Automatic reservations scan upward from a moving cursor, and fixed ones scan upward from the
 * requested number. MarkUsed records slots taken elsewhere, and each of these raises the cursor
 * past the slot it records. Initialize sets the cursor on its first call and afterwards only
 * raises it.
 */
using System;
using System.Collections.Generic;

namespace iFruitAddon2
{
    public static class ContactSlotBridge
    {
        private static readonly object _sync = new object();
        private static readonly HashSet<int> _usedSlots = new HashSet<int>();
        private static bool _initialized = false;
        /// <summary>
        /// Cursor where automatic scans begin; 40 applies only if a slot is reserved before
        /// Initialize runs.
        /// </summary>
        private static int _nextSlot = 40;

        public static void Initialize(int preferredStartSlot)
        {
            lock (_sync)
            {
                preferredStartSlot = Math.Max(preferredStartSlot, 0);
                if (!_initialized)
                {
                    _nextSlot = preferredStartSlot;
                    _initialized = true;
                    return;
                }
                // Later calls never lower the cursor, e.g. with the cursor at 45, a call with 42
                // leaves it at 45.
                if (preferredStartSlot > _nextSlot)
                {
                    _nextSlot = preferredStartSlot;
                }
            }
        }

        public static int ReserveAutoSlot()
        {
            lock (_sync)
            {
                int slot = GetNextFreeSlotLocked(_nextSlot);
                _usedSlots.Add(slot);
                _nextSlot = slot + 1;
                return slot;
            }
        }

        public static int ReserveFixedSlot(int requestedSlot)
        {
            lock (_sync)
            {
                // Negative requests clamp to 0; with 10 and 11 taken, a request for 10 returns 12.
                int slot = Math.Max(requestedSlot, 0);
                while (_usedSlots.Contains(slot))
                {
                    slot++;
                }

                _usedSlots.Add(slot);
                if (slot >= _nextSlot)
                {
                    _nextSlot = slot + 1;
                }

                return slot;
            }
        }

        public static void MarkUsed(int slot)
        {
            lock (_sync)
            {
                slot = Math.Max(slot, 0);
                _usedSlots.Add(slot);
                if (slot >= _nextSlot)
                {
                    _nextSlot = slot + 1;
                }
            }
        }

        /// <summary>
        /// Caller must hold _sync; returns the first unused slot at or above start.
        /// </summary>
        private static int GetNextFreeSlotLocked(int start)
        {
            int slot = Math.Max(start, 0);
            while (_usedSlots.Contains(slot))
            {
                slot++;
            }
            return slot;
        }
    }
}
