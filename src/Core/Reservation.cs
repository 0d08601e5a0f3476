/*
 * Of walks the stoves in id order and plans each queued dish with CookRun.Plan against the pantry
 * that is left. Each planned seat's takes are subtracted before the next dish is planned. For
 * returns the seat for one queue position, Covers asks whether a dish fits what all the claims
 * left, and Left is that final pantry.
 */
namespace CookingHub.Core;

/// <summary>
/// Which pantry food each standing queue's dishes will take, seat by seat, taking one seat after
/// another until the food runs out.
///
/// Every dish is planned against the food the dishes before it left, with the same seat logic the
/// pot will run, so the food a seat is counted for is the food its pot opens.
/// </summary>
public sealed class Reservation
{
    /// <summary>
    /// Keyed by stove id. Each list lines up with that stove's queue positions, null entries
    /// included.
    /// </summary>
    private readonly IReadOnlyDictionary<long, IReadOnlyList<IReadOnlyList<Take>>> _takes;
    private readonly bool _isSpoilingFirst;

    private Reservation(Kitchen left, IReadOnlyDictionary<long, IReadOnlyList<IReadOnlyList<Take>>> takes, bool isSpoilingFirst)
    {
        Left = left;
        _takes = takes;
        _isSpoilingFirst = isSpoilingFirst;
    }

    /// <summary>The pantry after every claim.</summary>
    public Kitchen Left { get; }

    /// <summary>
    /// Plan every queue in turn, in stove id order, against the food the ones before it left.
    /// </summary>
    public static Reservation Of(Kitchen kitchen, CookQueue queue, bool isSpoilingFirst, bool isByUnit)
    {
        var left = kitchen;
        var takes = new Dictionary<long, IReadOnlyList<IReadOnlyList<Take>>>();

        foreach (var stoveId in queue.ByStove.Keys.OrderBy(id => id))
        {
            var seats = new List<IReadOnlyList<Take>>();

            foreach (var recipeId in queue.For(stoveId))
            {
                // The lookup and cookability checks use the original kitchen, but the plan runs
                // against left, so a later dish only sees food that earlier seats did not claim.
                var seat = kitchen.Book.Recipes.TryGetValue(recipeId, out var recipe) && IsCookable(kitchen, recipe) ? CookRun.Plan(left, recipe, isSpoilingFirst) : null;

                if (seat is not null)
                {
                    // Only a planned seat draws the pantry down; a null seat leaves the food for
                    // the dishes after it.
                    left = Without(left, seat, isByUnit);
                }

                seats.Add(seat);
            }

            takes[stoveId] = seats;
        }

        return new Reservation(left, takes, isSpoilingFirst);
    }

    /// <summary>The food a standing queue's dish will take, or null if that dish has nothing this turn.</summary>
    public IReadOnlyList<Take>? For(long stoveId, int index)
    {
        return _takes.TryGetValue(stoveId, out var seats) && index >= 0 && index < seats.Count ? seats[index] : null;
    }

    /// <summary>
    /// Whether a dish's food is still there after every claim: what the panel shows as loadable.
    /// </summary>
    public bool Covers(Recipe recipe)
    {
        return CookRun.Plan(Left, recipe, _isSpoilingFirst) is not null;
    }

    /// <summary>Whether the game would even let a pot open for this dish, menu level and unlock.</summary>
    private static bool IsCookable(Kitchen kitchen, Recipe recipe)
    {
        return recipe.Id != Recipe.DarkFood && recipe.IsUnlocked(kitchen.Level, kitchen.CraftUnlocked);
    }

    /// <summary>
    /// The pantry minus one seat's takes: by units where the stove counts by unit or the food goes by
    /// use, by count otherwise.
    /// </summary>
    private static Kitchen Without(Kitchen kitchen, IReadOnlyList<Take> takes, bool isByUnit)
    {
        var units = takes
            .GroupBy(take => take.InstanceId)
            .ToDictionary(group => group.Key, group => group.Sum(take => isByUnit || take.IsByUse ? take.Units : take.Count));

        var stock = kitchen.Stock
            .Select(stack => units.TryGetValue(stack.InstanceId, out var taken) ? stack with { Count = stack.Count - taken } : stack)
            .Where(stack => stack.Count > 0)
            .ToList();

        return kitchen with { Stock = stock };
    }
}
