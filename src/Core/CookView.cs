/*
 * Serializes one cooking overlay as a single JSON object from the kitchen, the stove and optional
 * station extras. Overlay computes the advice and a freshness view up front, then writes flags,
 * the stove block, one book row per dish the finder yields, the pantry shelves, the queue state,
 * three index-aligned arrays built from the advice lines, and the nudges. The helpers write
 * fixed-shape fragments into the same writer, so each must be called where an object or array is
 * open. NoOverlay is the hide signal. Unknown readiness or part kinds throw instead of writing a
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CookingHub.Core;

// The cooking overlay's payload: one JSON object with the stove, the
// cookbook rows, the pantry, the queue, and the advice lines and nudges.
public static class CookView
{
    /// <summary>
    /// When extras are omitted, StationExtras.None applies, so the queue is empty, start is zero
    /// and last is null. The fresh view is built once and passed both to Finder.ForStove and to
    /// every book row, so rows and spreads read the same stock.
    /// </summary>
    public static string Overlay(Kitchen kitchen, Stove stove, bool isShowingOdds, StationExtras? extras = null, bool isShowingUnlearned = false) => Json.Object(json =>
    {
        var advice = Advice.For(kitchen, stove);
        var station = extras ?? StationExtras.None;
        var fresh = new FreshFood(kitchen.Book, kitchen.Stock);
        json.WriteBoolean("show", true);
        json.WriteBoolean("odds", isShowingOdds);
        json.WriteBoolean("unlearned", isShowingUnlearned);
        json.WriteBoolean("cooking", stove.IsCooking);
        // potEmpty is true only when the pot count is exactly zero.
        json.WriteBoolean("potEmpty", stove.PotCount == 0);
        json.WriteNumber("level", kitchen.Level);
        // floor comes from the cookbook's rules at the kitchen's level, so it is one value for
        // every row.
        json.WriteNumber("floor", kitchen.Book.Rules.Floor(kitchen.Level));

        WriteStation(json, kitchen, stove);

        json.WriteStartArray("book");
        foreach (var dish in Finder.ForStove(kitchen, stove, fresh, isShowingUnlearned))
        {
            // Every row is checked against the same reservation, which may be null.
            WriteBookRow(json, kitchen, stove, fresh, dish, station.Reserved);
        }
        json.WriteEndArray();

        json.WriteStartArray("pantry");
        foreach (var shelf in Pantry.For(kitchen)) { WriteShelf(json, shelf); }
        json.WriteEndArray();

        // last is written as null rather than left out, so the key is always present.
        if (station.Last is { } last) json.WriteNumber("last", last);
        else json.WriteNull("last");
        json.WriteNumber("start", station.Start);
        WriteIds(json, "queue", station.Queue);
        // queueCovered holds one boolean per queue entry, in queue order.
        WriteQueueCovered(json, stove, station);
        // The queue counts as full at CookQueue.Limit entries or more.
        json.WriteBoolean("queueFull", station.Queue.Count >= CookQueue.Limit);
        // addsDish asks CookRun.KeepsPot with a count of one.
        json.WriteBoolean("addsDish", CookRun.KeepsPot(kitchen, stove, 1));

        var lineIds = advice.Lines.Select(line => line.RecipeId);   // one per line, so ids, lines and lineGives line up by index
        WriteIds(json, "ids", lineIds);

        json.WriteStartArray("lines");
        foreach (var line in advice.Lines) { WriteOdds(json, line.Odds); }
        json.WriteEndArray();

        json.WriteStartArray("lineGives");
        foreach (var line in advice.Lines)
        {
            // A line whose recipe id isn't in the book gets a bare null, which keeps this array
            // aligned with ids and lines. A line without odds passes null chances to
            // DishGives.Expected.
            if (kitchen.Book.Recipes.TryGetValue(line.RecipeId, out var recipe)) WriteIds(json, null, DishGives.Expected(kitchen.Book, recipe, line.Odds?.Chances));
            else json.WriteNullValue();
        }
        json.WriteEndArray();

        json.WriteStartArray("nudges");
        foreach (var nudge in advice.Nudges)
        {
            json.WriteStartObject();
            // Any nudge kind other than Season is written as swap.
            json.WriteString("kind", nudge.Kind == NudgeKind.Season ? "season" : "swap");
            json.WriteNumber("item", nudge.ItemId);
            // gain is a whole percent through Percent, e.g. 0.125 becomes 13.
            if (nudge.PerfectGain is { } gain) json.WriteNumber("gain", Percent(gain));
            else json.WriteNull("gain");
            json.WriteEndObject();
        }
        json.WriteEndArray();
    });

    /// <summary>
    /// The hide payload is exactly {"show":false}.
    /// </summary>
    public static string NoOverlay() => Json.Object(json => json.WriteBoolean("show", false));

    private static void WriteStation(Utf8JsonWriter json, Kitchen kitchen, Stove stove)
    {
        // Cook time uses the first forecast whose recipe id isn't Recipe.DarkFood. With no such
        // forecast, or with an id the book lacks, cookSecs is null.
        var forecast = stove.Forecasts.FirstOrDefault(forecast => forecast.RecipeId != Recipe.DarkFood);
        Recipe? recipe = forecast is not null && kitchen.Book.Recipes.TryGetValue(forecast.RecipeId, out var found)
            ? found : null;
        json.WriteStartObject("stove");
        json.WriteString("name", stove.Name);
        // speed is rounded to two decimals, e.g. 1.236 gives 1.24.
        json.WriteNumber("speed", Math.Round(stove.SpeedRate, 2));
        json.WriteNumber("bonus", stove.QualityBonus);
        json.WriteBoolean("hotPot", stove.IsHotPot);
        // Math.Round without a mode rounds halves to even, so 90.5 seconds is written as 90.
        if (recipe is not null) json.WriteNumber("cookSecs", Math.Round(stove.CookSeconds(recipe)));
        else json.WriteNull("cookSecs");
        if (stove.Fuel is { } fuel)
        {
            json.WriteStartObject("fuel");
            json.WriteNumber("free", fuel.Free);
            json.WriteNumber("slots", fuel.Slots);
            json.WriteNumber("have", fuel.Have);
            // known is true when the fuel lists at least one preferred entry.
            json.WriteBoolean("known", fuel.Preferred.Count > 0);
            json.WriteEndObject();
        }
        else json.WriteNull("fuel");
        json.WriteEndObject();
    }

    private static void WriteBookRow(Utf8JsonWriter json, Kitchen kitchen, Stove stove, FreshFood fresh, Dish dish, Reservation? reserved)
    {
        // A row's hours and places come from every stack that matches any of the dish's needs.
        var (hours, places) = Spread(fresh, dish);
        var odds = dish.State == Readiness.Locked ? null : Finder.PlainOdds(kitchen, dish.Recipe, stove.QualityBonus);  // locked rows get no odds
        json.WriteStartObject();
        json.WriteNumber("id", dish.Recipe.Id);
        json.WriteString("state", StateName(dish.State));
        json.WriteBoolean("isNew", dish.IsNew);
        // setAside can only be true for a ready dish when a reservation exists and doesn't cover
        // this recipe. With no reservation, no row is set aside.
        json.WriteBoolean("setAside", dish.State == Readiness.Ready && reserved is not null && !reserved.Covers(dish.Recipe));
        // unlearned and showLevel are left out entirely for learned dishes.
        if (dish.IsUnlearned)
        {
            json.WriteBoolean("unlearned", true);
            json.WriteNumber("showLevel", dish.Recipe.ShowLevel);
        }
        if (odds is not null) WriteChances(json, odds);
        else json.WriteNull("chances");
        // gives uses the same odds as chances, so locked rows pass null chances.
        WriteIds(json, "gives", DishGives.Expected(kitchen.Book, dish.Recipe, odds?.Chances));
        json.WriteStartArray("places");
        foreach (var place in places) json.WriteStringValue(place);
        json.WriteEndArray();
        json.WriteStartArray("missing");
        // Only needs with a positive missing count are listed. type copies the need's IsType flag.
        foreach (var need in dish.Needs.Where(need => need.Missing > 0))
        {
            json.WriteStartObject();
            json.WriteNumber("id", need.Id);
            json.WriteBoolean("type", need.IsType);
            json.WriteEndObject();
        }
        json.WriteEndArray();
        // Negative hours clamp to zero before rounding to one decimal, e.g. -2 gives 0 and 3.46
        // gives 3.5.
        if (hours is { } soonest) json.WriteNumber("hours", Math.Round(Math.Max(0, soonest), 1));
        else json.WriteNull("hours");
        json.WriteEndObject();
    }

    /// <summary>
    /// Matching honours the recipe's IsExact for every need. Stacks without hours never change
    /// soonest, which stays null when no stack has hours. Places are deduplicated through the set,
    /// then sorted ordinally so the output order is stable, e.g. "b" and "A" come out as "A", "b".
    /// </summary>
    private static (double? Soonest, List<string> Places) Spread(FreshFood fresh, Dish dish)
    {
        double? soonest = null;
        var places = new HashSet<string>(StringComparer.Ordinal);
        foreach (var need in dish.Needs)
        {
            foreach (var stack in fresh.Matching(dish.Recipe.IsExact, need.Id))
            {
                if (stack.HoursLeft is { } hours && (soonest is null || hours < soonest.Value)) soonest = hours;
                places.Add(stack.Place);
            }
        }
        var list = places.ToList();
        list.Sort(StringComparer.Ordinal);
        return (soonest, list);
    }

    /// <summary>
    /// A queue position counts as covered when there is no reservation at all, or when the
    /// reservation has an entry for this stove's furniture id at that position.
    /// </summary>
    private static void WriteQueueCovered(Utf8JsonWriter json, Stove stove, StationExtras station)
    {
        json.WriteStartArray("queueCovered");
        for (var order = 0; order < station.Queue.Count; order++)
        {
            json.WriteBooleanValue(station.Reserved is null || station.Reserved.For(stove.FurnitureId, order) is not null);
        }
        json.WriteEndArray();
    }

    // A named array of ids, or an unnamed one when name is null.
    private static void WriteIds(Utf8JsonWriter json, string? name, IEnumerable<int> ids)
    {
        // The unnamed form is valid only where the writer is inside an array, as in lineGives.
        if (name is null) json.WriteStartArray(); else json.WriteStartArray(name);
        foreach (var id in ids) json.WriteNumberValue(id);
        json.WriteEndArray();
    }

    // Whole percentages, rounded half away from zero.
    private static int Percent(double chance) => (int)Math.Round(chance * 100, MidpointRounding.AwayFromZero);

    private static void WriteChances(Utf8JsonWriter json, Odds odds)
    {
        json.WriteStartArray("chances");
        foreach (var chance in odds.Chances) json.WriteNumberValue(Percent(chance));
        json.WriteEndArray();
    }

    private static void WriteShelf(Utf8JsonWriter json, Shelf shelf)
    {
        json.WriteStartObject();
        json.WriteNumber("item", shelf.ItemId);
        json.WriteNumber("count", shelf.Count);
        json.WriteNumber("spoiled", shelf.Spoiled);
        // Shelf hours use the same clamp and rounding as the book rows.
        if (shelf.SoonestHours is { } soonest) json.WriteNumber("hours", Math.Round(Math.Max(0, soonest), 1));
        else json.WriteNull("hours");
        json.WriteStartArray("places");
        foreach (var place in shelf.Places) json.WriteStringValue(place);
        json.WriteEndArray();
        json.WriteEndObject();
    }

    /// <summary>
    /// A line with no odds writes a bare null, so lines stays index-aligned with ids.
    /// </summary>
    private static void WriteOdds(Utf8JsonWriter json, Odds? odds)
    {
        if (odds is null)
        {
            json.WriteNullValue();
            return;
        }
        json.WriteStartObject();
        json.WriteNumber("floor", odds.Floor);
        WriteChances(json, odds);
        json.WriteStartArray("parts");
        foreach (var part in odds.Parts)
        {
            json.WriteStartObject();
            json.WriteString("kind", PartName(part.Kind));
            json.WriteNumber("value", part.Value);
            json.WriteNumber("count", part.Count);
            json.WriteEndObject();
        }
        json.WriteEndArray();
        json.WriteNumber("lowest", odds.Lowest);
        json.WriteEndObject();
    }

    /// <summary>
    /// An unknown value throws out of Json.Object, so no payload is produced rather than one with a
    /// name the overlay can't read.
    /// </summary>
    private static string StateName(Readiness state) => state switch
    {
        Readiness.Ready => "ready",
        Readiness.MissingOne => "one",
        Readiness.Short => "short",
        Readiness.Locked => "locked",
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, "unknown readiness"),
    };

    /// <summary>
    /// PartKind.Seasoning is written as season.
    /// </summary>
    private static string PartName(PartKind kind) => kind switch
    {
        PartKind.Fresh => "fresh",
        PartKind.Rotten => "rotten",
        PartKind.Seasoning => "season",
        PartKind.Exact => "exact",
        PartKind.Stove => "stove",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "unknown part"),
    };
}
