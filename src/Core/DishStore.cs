/*
 * Puts dishes that were served unattended onto shelves, and turns each outcome into popup text.
 * PutAway gets the waiting dishes from the game and prunes the retry state down to them. For each
 * dish that is due, it tries the shelves in Targets order and stops at the first one whose Move
 * succeeds. The outcome goes back into DishRetry, which either schedules a retry WaitSeconds later
 * or forgets the dish. Note and Describe then word the result.
 */
namespace CookingHub.Core;

/// <summary>The store options, in order: sorted to hold the dish, else to hold something of its kind.</summary>
public static class DishStore
{
    /// <summary>
    /// Drops shelves that have neither a tag rank nor the same item. Tagged shelves come first,
    /// ordered by higher Specificity, then lower Level, then same-item shelves. Example: A
    /// (Specificity 2, Level 3), B (Specificity 2, Level 1) and C (untagged, same item) order as B,
    /// A, C.
    /// </summary>
    public static IReadOnlyList<DishStorage> Targets(IEnumerable<DishStorage> shelves) =>
        shelves
            .Where(shelf => shelf.TagRank is not null || shelf.HoldsSameItem)
            .OrderByDescending(shelf => shelf.TagRank is not null)
            .ThenByDescending(shelf => shelf.TagRank?.Specificity ?? 0)
            .ThenBy(shelf => shelf.TagRank?.Level ?? 0)
            .ThenByDescending(shelf => shelf.HoldsSameItem)
            .ToList();

    /// <summary>Put every dish served unattended into the first sorted shelf with room for it.</summary>
    public static IReadOnlyList<Stored> PutAway(IDishGame game, DishRetry? retry = null, double now = 0)
    {
        var waiting = game.WaitingDishes();
        var stored = new List<Stored>();
        // Pruning runs before any IsDue check, so a dish that left can't leave a stale wait behind
        // for a reused id.
        retry?.KeepOnly(waiting);
        foreach (var dish in waiting)
        {
            // Without a retry tracker, every waiting dish is tried on every call. With one, a dish
            // that stayed is skipped until its time comes, and skipped dishes are left out of the
            // returned list.
            if (retry is null || retry.IsDue(dish, now))
            {
                var put = PutAway(game, dish);
                retry?.Saw(put, now);
                stored.Add(put);
            }
        }
        return stored;
    }

    /// <summary>
    /// Every shelf that refuses is recorded by name. If there are no targets at all, the result is
    /// Stays with zero refusals.
    /// </summary>
    private static Stored PutAway(IDishGame game, ReadyDish dish)
    {
        var refused = new List<string>();
        foreach (var storage in Targets(game.ShelvesFor(dish)))
        {
            if (game.Move(dish, storage.OwnerId))
            {
                return new Stored.Into(dish, storage);
            }
            refused.Add(storage.Name);
        }
        return new Stored.Stays(dish, refused);
    }

    /// <summary>The popup a served dish earns, worded by what actually happened to it.</summary>
    public static DishNote Note(Stored stored, bool isQueued, bool isChinese)
    {
        var note = Describe(stored, isChinese);
        if (stored is Stored.Stays && isQueued) note += Texts.DishStaysQueue.Say(isChinese, DishRetry.WaitSeconds);
        // The note is a warning exactly when the dish stayed.
        return new DishNote(note, stored is Stored.Stays);
    }

    /// <summary>
    /// A Stays result is worded by its refusal count: zero means no shelf qualified, one names that
    /// shelf, and more names only the first shelf that refused.
    /// </summary>
    public static string Describe(Stored stored, bool isChinese) => stored switch
    {
        Stored.Into into => Texts.DishStored.Say(isChinese, into.Dish.Name, into.Storage.Name),
        Stored.Stays { Refused.Count: 0 } stays => Texts.DishStays.Say(isChinese, stays.Dish.Name),
        Stored.Stays { Refused.Count: 1 } stays => Texts.DishStaysFull.Say(isChinese, stays.Dish.Name, stays.Refused[0]),
        Stored.Stays stays => Texts.DishStaysAllFull.Say(isChinese, stays.Dish.Name, stays.Refused[0]),
        _ => throw new InvalidOperationException("unknown put away result"),
    };
}

/// <summary>Knows when a served dish that stayed can be tried again.</summary>
public sealed class DishRetry
{
    /// <summary>How long a dish waits before bothering again, in game seconds.</summary>
    public const double WaitSeconds = 30;

    /// <summary>
    /// The game time of the next allowed attempt, keyed by dish instance id. A missing key means
    /// the dish is due now.
    /// </summary>
    private readonly Dictionary<long, double> _nextTryAt = new();

    /// <summary>
    /// Example: a dish stays at now=10, so next is 40. At 39.9 it is not due; at 40 it is.
    /// </summary>
    public bool IsDue(ReadyDish dish, double now) =>
        !_nextTryAt.TryGetValue(dish.InstanceId, out var next) || now >= next;

    /// <summary>A dish that stays is tried again later. One that left is worked out.</summary>
    public void Saw(Stored stored, double now)
    {
        if (stored is Stored.Stays)
        {
            // Overwrites any earlier time, so each stay pushes the next try a full wait past now.
            _nextTryAt[stored.Dish.InstanceId] = now + WaitSeconds;
            return;
        }
        _nextTryAt.Remove(stored.Dish.InstanceId);
    }

    /// <summary>Forgets dishes that left without a chance to try, so a reused id starts fresh.</summary>
    public void KeepOnly(IReadOnlyList<ReadyDish> waiting)
    {
        // Skips building the id set when nothing is tracked.
        if (_nextTryAt.Count == 0) return;
        var ids = new HashSet<long>();
        foreach (var dish in waiting) ids.Add(dish.InstanceId);
        // ToList copies the stale keys first, because removing from a dictionary while enumerating
        // its keys throws.
        foreach (var id in _nextTryAt.Keys.Where(id => !ids.Contains(id)).ToList()) _nextTryAt.Remove(id);
    }
}

/// <summary>The popup a served dish leaves: its text, and whether it shows as a warning.</summary>
public sealed record DishNote(string Text, bool IsWarning);
