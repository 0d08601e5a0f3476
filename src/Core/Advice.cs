/*
 * Turns the kitchen and one stove into a chance table for each forecast dish and a short list of
 * nudges toward Perfect. MixOf reduces the pot to the three facts scoring needs; For scores every
 * forecast with that mix, then rescores altered copies of it for the first scorable forecast and
 * keeps the change in the Perfect share. Everything is static and reads only its arguments.
 */
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

// What the pot would produce right now, and what to add to it. Pure: no
// game objects.
public sealed record ForecastOdds(int RecipeId, Odds? Odds);

// One thing that would raise the best chance. ItemId is the stack to add
// or to use. PerfectGain is the absolute rise in the share that cooks
// Perfect, or null when the change was not worked out.
public sealed record Nudge(NudgeKind Kind, int ItemId, double? PerfectGain);

// Every forecast the stove holds, each with its share breakdown, and the
// nudges: at most one seasoning and one swap per spoiled item.
public sealed record PotAdvice(
    IReadOnlyList<ForecastOdds> Lines, IReadOnlyList<Nudge> Nudges);

public static class Advice
{
    // The pot as it would be scored: whether anything in it is spoiled,
    // the seasonings it holds and the fuel.
    public static PotMix MixOf(Cookbook book, Stove stove) => new(
        stove.Pot.Any(stack => stack.IsSpoiled),
        stove.Pot.Count(stack => book.TypeOf(stack.ItemId) == FoodType.Seasonings),
        stove.QualityBonus);

    // Forecasts with their odds, and the nudges toward Perfect. No nudge
    // is offered while anything cooks or before a forecast has odds.
    public static PotAdvice For(Kitchen kitchen, Stove stove)
    {
        // Computed once from the current pot and shared by every forecast line.
        PotMix mix = MixOf(kitchen.Book, stove);
        var lines = stove.Forecasts
            .Select(forecast => new ForecastOdds(
                forecast.RecipeId, OddsOf(kitchen, forecast.RecipeId, mix)))
            .ToList();
        // Nudges are worked out against this first scorable forecast only; later forecasts get
        // none.
        ForecastOdds? first = lines.FirstOrDefault(line => line.Odds != null);
        if (first?.Odds == null || stove.IsCooking)
        {
            return new PotAdvice(lines, new List<Nudge>());
        }
        // The indexer cannot miss here: a non-null Odds means OddsOf found this recipe with
        // TryGetValue.
        Recipe recipe = kitchen.Book.Recipes[first.RecipeId];
        var nudges = new List<Nudge>();
        // No seasoning is suggested without fuel, and SeasoningToAdd also yields null when the pot
        // has no room.
        int? seasoning = stove.Fuel == null ? null : SeasoningToAdd(kitchen, stove);
        if (seasoning.HasValue)
        {
            // Rescores a copy of the mix with one more seasoning; `with` leaves mix untouched for
            // the swap step. Example: Perfect 0.20 now and 0.35 with the seasoning gives a gain of
            // 0.15.
            double gain = Gain(kitchen, recipe, first.Odds,
                mix with { Seasonings = mix.Seasonings + 1 });
            // A zero or negative gain drops the seasoning nudge entirely.
            if (gain > 0)
            {
                nudges.Add(new Nudge(NudgeKind.Season, seasoning.Value, gain));
            }
        }
        // Added after the seasoning, so a seasoning nudge, when present, is always first.
        nudges.AddRange(Swaps(kitchen, stove, recipe, first.Odds, mix));
        return new PotAdvice(lines, nudges);
    }

    // The fresh stack of one item closest to spoiling, or null when the
    // stock holds no fresh stack of it.
    public static Stack? FreshFor(Kitchen kitchen, int itemId) => kitchen.Stock
        .Where(stack => stack.ItemId == itemId && !stack.IsSpoiled && stack.Count > 0)
        .OrderBy(stack => stack.HoursLeft ?? double.MaxValue)
        .FirstOrDefault();

    // The seasoning closest to spoiling, not already in the pot, or null
    // when the pot has no room.
    public static int? SeasoningToAdd(Kitchen kitchen, Stove stove)
    {
        if (stove.Room == 0)
        {
            return null;
        }
        var inPot = stove.Pot.Select(stack => stack.ItemId).ToHashSet();
        // A null HoursLeft counts as never spoiling and sorts last; OrderBy is stable, so ties
        // keep stock order. The item ID is returned, not the stack.
        return kitchen.Stock
            .Where(stack => !stack.IsSpoiled && stack.Count > 0 && !inPot.Contains(stack.ItemId)
                && kitchen.Book.TypeOf(stack.ItemId) == FoodType.Seasonings)
            .OrderBy(stack => stack.HoursLeft ?? double.MaxValue)
            .FirstOrDefault()?.ItemId;
    }

    // The chance row of one recipe, or null when the recipe is unknown or
    // has no odds.
    private static Odds? OddsOf(Kitchen kitchen, int recipeId, PotMix mix) =>
        kitchen.Book.Recipes.TryGetValue(recipeId, out Recipe? recipe)
            && recipe.HasOdds
                ? Quality.For(kitchen.Book.Rules, kitchen.Level, recipe, mix)
                : null;

    // One swap nudge per distinct spoiled item in the pot that the stock
    // holds fresh. PerfectGain is worked out only when exactly one
    // distinct item is spoiled.
    private static IEnumerable<Nudge> Swaps(
        Kitchen kitchen, Stove stove, Recipe recipe, Odds now, PotMix mix)
    {
        // Distinct, so two spoiled stacks of one item give a single nudge.
        var spoiled = stove.Pot.Where(stack => stack.IsSpoiled)
            .Select(stack => stack.ItemId).Distinct().ToList();
        // Clearing HasSpoiled only models the pot after a swap when one item is the sole cause;
        // with two spoiled items, swapping one would leave HasSpoiled true, so the gain stays
        // null.
        double? gain = spoiled.Count == 1
            ? Gain(kitchen, recipe, now, mix with { HasSpoiled = false })
            : null;
        // Items with no fresh stack in stock get no nudge; every nudge shares the same gain.
        return spoiled.Where(itemId => FreshFor(kitchen, itemId) != null)
            .Select(itemId => new Nudge(NudgeKind.Swap, itemId, gain));
    }

    /// <summary>
    /// New Perfect share minus the current one, so it can be negative.
    /// </summary>
    private static double Gain(Kitchen kitchen, Recipe recipe, Odds now, PotMix changed) =>
        Quality.For(kitchen.Book.Rules, kitchen.Level, recipe, changed).Of(Tier.Perfect)
        - now.Of(Tier.Perfect);
}
