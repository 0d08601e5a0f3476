/*
 * Folds everything the overlay shows into one 64-bit fingerprint, so the caller redraws only when
 * the fingerprint changes. Of feeds kitchen fields, display flags, the queue and the stove into a
 * Print accumulator in a fixed order, and each Add folds one value into the running state. Sets
 * and queue entries are summed, so their order does not matter. Prints are only comparable within
 * one process, because ordinal string hashes and identity hashes differ between runs.
 */
using System.Runtime.CompilerServices;

namespace CookingHub.Core;

#nullable disable
public static class OverlayPrint
{
    public static ulong Of(
        Kitchen kitchen, bool isShowingOdds, bool isSpoilingFirst,
        CookQueue queue, int? last, int startToken, bool isShowingUnlearned = false)
    {
        var print = new Print();
        // The book counts by object identity, so a new book instance changes the print even when
        // its content is equal.
        print.Add(RuntimeHelpers.GetHashCode(kitchen.Book));
        print.Add(kitchen.Level);
        print.Add(kitchen.MultiPotLevel);
        print.AddSet(kitchen.Cooked);
        print.AddSet(kitchen.CraftUnlocked);
        print.AddStacks(kitchen.Stock);
        print.Add(isShowingOdds ? 1 : 0);
        print.Add(isSpoilingFirst ? 1 : 0);
        print.Add(isShowingUnlearned ? 1 : 0);
        print.Add(last ?? -1);
        print.Add(startToken);
        print.AddQueue(queue);
        // A missing stove adds a single -1 in place of all its fields.
        if (kitchen.Stove is { } stove) print.AddStove(stove);
        else print.Add(-1);
        return print.Value;
    }

    private struct Print
    {
        public ulong Value;

        /// <summary>
        /// This step depends on order: it multiplies the state by 31, adds the value and a
        /// constant, then runs Mix.
        /// </summary>
        public void Add(long value) =>
            Value = Mix(Value * 31UL + (ulong)value + 0x9E3779B97F4A7C15UL);

        public void Add(string text) =>
            Add(text is null ? -1 : StringComparer.Ordinal.GetHashCode(text));

        /// <summary>
        /// Hashes the exact bit pattern of the double, so any change in the value changes the
        /// print.
        /// </summary>
        public void Add(double? value) =>
            Add(value is { } number
                ? BitConverter.DoubleToInt64Bits(number)
                : long.MinValue);

        public void AddSet(IEnumerable<int> ids)
        {
            if (ids is null)
            {
                Add(-1);
                return;
            }
            // Each id is mixed on its own and summed, so order is ignored but the count and any
            // duplicates matter; for example, {1,2} and {2,1} give the same print.
            var sum = 0UL;
            var count = 0;
            foreach (var id in ids)
            {
                sum += Mix((ulong)id + 7146057691288625177UL);
                count++;
            }
            Add(count);
            Add((long)sum);
        }

        /// <summary>
        /// Stacks are hashed in list order, so reordering the stock changes the print.
        /// </summary>
        public void AddStacks(IReadOnlyList<Stack> stacks)
        {
            Add(stacks.Count);
            foreach (var stack in stacks)
            {
                Add(stack.InstanceId);
                Add(stack.ItemId);
                Add(stack.Count);
                Add(stack.OwnerId);
                Add(stack.Place);
                Add(stack.HoursLeft);
                Add(stack.IsSpoiled ? 1 : 0);
            }
        }

        public void AddQueue(CookQueue queue)
        {
            // Each stove entry gets its own fresh Print and the results are summed, so the
            // enumeration order of ByStove cannot change the result. The order of ids within one
            // stove still does.
            var sum = 0UL;
            foreach (var (stove, ids) in queue.ByStove)
            {
                var step = new Print();
                step.Add(stove);
                step.Add(ids.Count);
                foreach (var id in ids)
                    step.Add(id);
                sum += step.Value;
            }
            Add(queue.ByStove.Count);
            Add((long)sum);
        }

        public void AddStove(Stove stove)
        {
            Add(stove.FurnitureId);
            Add(stove.WorkbenchId);
            Add(stove.BagId);
            Add(stove.MaxFood);
            Add(stove.IsHotPot ? 1 : 0);
            Add(stove.IsCooking ? 1 : 0);
            Add(stove.QualityBonus);
            AddSet(stove.Allowed);
            AddStacks(stove.Pot);
            Add(stove.Forecasts.Count);
            foreach (var forecast in stove.Forecasts)
            {
                Add(forecast.RecipeId);
                // Packs both flags into one value from 0 to 3.
                Add((forecast.IsExact ? 1 : 0) | (forecast.IsKnown ? 2 : 0));
            }
            Add(stove.Name);
            // Hashes the float's bits, so even tiny rate changes alter the print.
            Add(BitConverter.SingleToInt32Bits(stove.SpeedRate));
            Add(stove.HotPotSeconds);
            Add(stove.SlotsByUnit ? 1 : 0);
            // A missing fuel adds -1 in place of its fields.
            if (stove.Fuel is { } fuel)
            {
                Add(fuel.Slots);
                Add(fuel.Used);
                AddSet(fuel.Preferred);
                AddStacks(fuel.Stock);
            }
            else Add(-1);
        }

        /// <summary>
        /// Rounds of xor-shift and multiply spread every input bit across the result, so nearby
        /// inputs land far apart.
        /// </summary>
        private static ulong Mix(ulong x)
        {
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }
    }
}
