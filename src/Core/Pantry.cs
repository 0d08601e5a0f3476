/*
 * Turns the kitchen's stock into one summary per item and counts fresh food nearing its end. Both
 * read only Kitchen.Stock, and the book's item names are used just to break ties in the ordering.
 * In SpoilingSoon a stack whose HoursLeft is null never passes the lifted comparison, so untimed
 * stacks are never counted as spoiling soon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

// What one item looks like across the kitchen: how much of it there is in total, how much has gone off,
// and how long the fresh part has left. The stacks behind it stay where they are - this is the summary
// the panel prints, not a physical arrangement of the food.
//
//   SoonestHours - the shortest of the fresh stacks' known times left.
//                  Null when there is none.
public sealed record Shelf(int ItemId, int Count, int Spoiled, double? SoonestHours, IReadOnlyList<string> Places);

// Reads the stacks in the kitchen's stock. It reads them, it never changes them.
public static class Pantry
{
    // Everything in the kitchen and how it has gone, one line per item.
    //
    // A stack whose shelf-life timer has not started (`HoursLeft` is null) still counts; it only has no
    // say in how soon the item turns. Empty stacks are left out.
    //
    // Spoiled food first - it is what to clear out, which is the panel's whole job - then by how soon the
    // rest turns, then by name so the list keeps its place between one read and the next.
    public static IReadOnlyList<Shelf> For(Kitchen kitchen) => kitchen.Stock
        .Where(stack => stack.Count > 0)
        .GroupBy(stack => stack.ItemId)
        .Select(group =>
        {
            // Spoiled stacks add their whole counts to Spoiled, and their times left never feed
            // SoonestHours.
            var spoiled = group.Where(stack => stack.IsSpoiled);
            // Only fresh, timed stacks are kept; Min over nullable doubles skips nulls and gives
            // null when none remain, so fresh times 5.0, null and 2.5 give 2.5.
            var softening = group.Where(stack => !stack.IsSpoiled).Select(stack => stack.HoursLeft).Where(hours => hours != null);
            // Count includes spoiled stacks too, so 3 fresh plus 2 spoiled gives Count 5 and
            // Spoiled 2. Places are made distinct and sorted ordinally so the list reads the same
            // on every read.
            return new Shelf(
                group.Key,
                group.Sum(stack => stack.Count),
                spoiled.Sum(stack => stack.Count),
                softening.Min(),
                group.Select(stack => stack.Place).Distinct().OrderBy(place => place, StringComparer.Ordinal).ToList());
        })
        .OrderByDescending(shelf => shelf.Spoiled > 0)
        .ThenBy(shelf => shelf.SoonestHours ?? double.MaxValue)
        .ThenBy(shelf => kitchen.Book.ItemName(shelf.ItemId), StringComparer.Ordinal)
        .ToList();

    // How much of the fresh food comes to the end of its shelf-life within `hours` - the heads-up the
    // panel shows when something is about to go and you will want to get it in the pan.
    public static int SpoilingSoon(Kitchen kitchen, double hours) =>
        kitchen.Stock.Where(stack => !stack.IsSpoiled && stack.HoursLeft <= hours).Sum(stack => stack.Count);
}
