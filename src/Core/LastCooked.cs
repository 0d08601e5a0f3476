/*
 * Remembers what each stove last cooked this session. The open stove is shown to See on every
 * refresh: while it is idle, the first of its forecasts that is not Recipe.DarkFood is pending, and
 * once that stove is seen cooking, the pending recipe becomes what it last cooked. Every See gives
 * a new record and leaves the old one as it was.
 */
namespace CookingHub.Core;

/// <summary>What each stove last cooked, and what the open stove is about to cook.</summary>
public sealed record LastCooked
{
    /// <summary>Knows nothing: no stove watched, nothing pending, nothing cooked.</summary>
    public static readonly LastCooked None = new();

    /// <summary>The recipe each stove last started, keyed by furniture id.</summary>
    private IReadOnlyDictionary<long, int> _cooked = new Dictionary<long, int>();

    /// <summary>The stove seen at the last refresh, or null when none was open.</summary>
    public long? WatchedId { get; private init; }

    /// <summary>The recipe the watched stove would cook, while it is idle; null otherwise.</summary>
    public int? Pending { get; private init; }

    /// <summary>The recipe a stove last cooked this session, or null when none was seen.</summary>
    public int? For(long furnitureId) => _cooked.TryGetValue(furnitureId, out var recipeId) ? recipeId : null;

    /// <summary>The record after seeing the open stove, or no stove.</summary>
    public LastCooked See(Stove? stove)
    {
        if (stove is null)
        {
            return this with { WatchedId = null, Pending = null };
        }

        if (!stove.IsCooking)
        {
            var pending = stove.Forecasts.FirstOrDefault(forecast => forecast.RecipeId != Recipe.DarkFood)?.RecipeId;
            return this with { WatchedId = stove.FurnitureId, Pending = pending };
        }

        // Only the stove the recipe was pending on turns it into what that stove cooked.
        if (WatchedId == stove.FurnitureId && Pending is { } started)
        {
            var cooked = _cooked.ToDictionary(pair => pair.Key, pair => pair.Value);
            cooked[stove.FurnitureId] = started;
            return this with { WatchedId = stove.FurnitureId, Pending = null, _cooked = cooked };
        }

        return this with { WatchedId = stove.FurnitureId, Pending = null };
    }
}
