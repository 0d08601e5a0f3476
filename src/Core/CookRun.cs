/*
 * Turns player requests into item moves through ICookGame. Each public action first reads the game
 * through Reach (TopUp calls Read directly), works from that snapshot of kitchen and stove, then
 * asks the game to move stacks or units, and returns a Pressed holding success and the phrase to
 * show. Loading a recipe plans ingredient takes with Plan, which orders stock by spoil time
 * through Ordered and covers each amount through Cover, checks them against stove room, and may
 * empty the pot first. Whenever items have been moved out, the game is read again before anything
 * is moved in, since the old snapshot no longer matches. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

/// <summary>
/// The cooking actions. Each returns what to say. All move items through the game, which checks the rest.
/// </summary>
public static class CookRun
{
    /// <summary>
    /// Loads one recipe into the stove, emptying the pot first when it cannot keep what is in it.
    /// </summary>
    public static Pressed Fill(ICookGame game, int recipeId, bool isSpoilingFirst, bool isChinese, CookQueue? queue = null)
    {
        // Reach refuses when the game is not ready, there is no stove, or the stove is busy
        // cooking, and its Pressed is passed back unchanged.
        var reached = Reach(game, isChinese);
        return reached switch
        {
            Reached.Open open => Fill(game, open.Kitchen, open.Stove, recipeId, isSpoilingFirst, isChinese, queue ?? CookQueue.Empty),
            Reached.Refused refused => refused.Pressed,
            _ => throw new InvalidOperationException("unknown reach"),
        };
    }

    /// <summary>Puts one batch of an ingredient into the pot.</summary>
    public static Pressed Add(ICookGame game, int itemId, bool isChinese)
    {
        var reached = Reach(game, isChinese);
        return reached switch
        {
            Reached.Open open => Add(game, open.Kitchen, open.Stove, itemId, isChinese),
            Reached.Refused refused => refused.Pressed,
            _ => throw new InvalidOperationException("unknown reach"),
        };
    }

    /// <summary>Makes the last food of this stove again.</summary>
    public static Pressed Repeat(
        ICookGame game,
        LastCooked last,
        bool isSpoilingFirst,
        bool isChinese,
        CookQueue? queue = null)
    {
        var reached = Reach(game, isChinese);
        Kitchen kitchen;
        Stove stove;
        switch (reached)
        {
            case Reached.Open open: kitchen = open.Kitchen; stove = open.Stove; break;
            case Reached.Refused refused: return refused.Pressed;
            default: throw new InvalidOperationException("unknown reach");
        }

        // Reach runs first here because the remembered recipe depends on the stove reached. For
        // gives a nullable id; null means nothing is remembered for this furniture and is answered
        // with NoLast.
        var id = last.For(stove.FurnitureId);
        return id is { } recipeId
            ? Fill(game, kitchen, stove, recipeId, isSpoilingFirst, isChinese, queue ?? CookQueue.Empty)
            : No(Texts.NoLast, isChinese);
    }

    /// <summary>Puts fuel into the stove.</summary>
    public static Pressed TopUp(ICookGame game, bool isChinese)
    {
        // Unlike the other actions this reads the game directly, without Reach, so fuel is
        // accepted while the stove is cooking; only a missing stove or an unready game refuses.
        return game.Read() switch
        {
            CookRead.Ready { Kitchen: { Stove: { } stove } } => TopUp(game, stove, isChinese),
            CookRead.Ready => No(Texts.NoStove, isChinese),
            CookRead.NotReady notReady => new Pressed(false, Texts.NotReady.Say(isChinese, notReady.Reason)),
            _ => No(Texts.NoGame, isChinese),
        };
    }

    /// <summary>Swaps the spoiled servings of an ingredient in the pot for fresh ones.</summary>
    public static Pressed Swap(ICookGame game, int itemId, bool isChinese)
    {
        var reached = Reach(game, isChinese);
        return reached switch
        {
            Reached.Open open => SwapOut(game, open.Kitchen, open.Stove, itemId, isChinese),
            Reached.Refused refused => refused.Pressed,
            _ => throw new InvalidOperationException("unknown reach"),
        };
    }

    private static Pressed Fill(
        ICookGame game,
        Kitchen kitchen,
        Stove stove,
        int recipeId,
        bool isSpoilingFirst,
        bool isChinese,
        CookQueue queue)
    {
        // Checks run from cheapest to dearest: unknown recipe, a stove that does not take it,
        // missing ingredients, then size.
        if (!kitchen.Book.Recipes.TryGetValue(recipeId, out var recipe))
        {
            return No(Texts.NoRecipe, isChinese);
        }

        if (!stove.Takes(recipeId))
        {
            return new Pressed(false, Texts.StoveRefuses.Say(isChinese, recipe.Name));
        }

        // Planning uses only what the reservation leaves, so ingredients held by the queue are not
        // taken for this dish.
        var reservation = Reservation.Of(kitchen, queue, isSpoilingFirst, stove.SlotsByUnit);
        var takes = Plan(reservation.Left, recipe, isSpoilingFirst);
        if (takes is null)
        {
            // Short plans again against the whole kitchen to tell missing stock apart from stock
            // that is only set aside.
            return Short(kitchen, recipe, isSpoilingFirst, isChinese);
        }

        var slots = Slots(stove, takes);
        // Example: with MaxFood 4, takes needing 3 and 2 slots give 5, and the fill is refused
        // before anything moves.
        if (slots > stove.MaxFood)
        {
            return new Pressed(false, Texts.TooBig.Say(isChinese, recipe.Name, slots, stove.MaxFood));
        }

        // An empty pot needs no room check beyond MaxFood.
        if (stove.Pot.Count == 0)
        {
            return Load(game, stove, recipe, takes, Texts.Filled, isChinese);
        }

        // What is in the pot stays only when the pot can take the batch as well.
        if (KeepsPot(kitchen, stove, slots))
        {
            return Load(game, stove, recipe, takes, Texts.AddedDish, isChinese);
        }

        // If one stack cannot be moved out, the stacks moved before it stay out and the fill stops
        // here.
        if (!EmptyPot(game, stove))
        {
            return No(Texts.EmptyRefused, isChinese);
        }

        // The pot is read again; one that is not empty now is refused, never assumed empty.
        return Reach(game, isChinese) switch
        {
            Reached.Open open when open.Stove is { Pot: { Count: 0 } } =>
                FillEmpty(game, open.Kitchen, open.Stove, recipe, isSpoilingFirst, isChinese, queue),
            Reached.Open => No(Texts.EmptyRefused, isChinese),
            Reached.Refused refused => refused.Pressed,
            _ => throw new InvalidOperationException("unknown reach"),
        };
    }

    /// <summary>
    /// Plans again from the fresh read, because emptying the pot put items back into stock and the
    /// first plan's takes may no longer match it.
    /// </summary>
    private static Pressed FillEmpty(
        ICookGame game,
        Kitchen kitchen,
        Stove stove,
        Recipe recipe,
        bool isSpoilingFirst,
        bool isChinese,
        CookQueue queue)
    {
        var reservation = Reservation.Of(kitchen, queue, isSpoilingFirst, stove.SlotsByUnit);
        var takes = Plan(reservation.Left, recipe, isSpoilingFirst);
        return takes is null ? Short(kitchen, recipe, isSpoilingFirst, isChinese) : Load(game, stove, recipe, takes, Texts.Filled, isChinese);
    }

    /// <summary>
    /// Only called after a failed plan, so the result is always a failure, worded as NotEnough or
    /// as SetAside.
    /// </summary>
    private static Pressed Short(Kitchen kitchen, Recipe recipe, bool isSpoilingFirst, bool isChinese)
    {
        var fitting = Plan(kitchen, recipe, isSpoilingFirst);
        return new Pressed(false, (fitting is null ? Texts.NotEnough : Texts.SetAside).Say(isChinese, recipe.Name));
    }

    /// <summary>Moves the counted batches to the cooking spot, in the order planned.</summary>
    private static Pressed Load(
        ICookGame game,
        Stove stove,
        Recipe recipe,
        IReadOnlyList<Take> takes,
        Phrase done,
        bool isChinese)
    {
        // MoveIn counts whole takes, and a take moved only in part is not counted. Example: 3 of 4
        // takes moved gives MovedSome with 3 and 4 and still counts as success because something
        // went in; 0 of 4 is a failure.
        var moved = MoveIn(game, takes, stove.WorkbenchId);
        return moved == takes.Count
            ? new Pressed(true, done.Say(isChinese, recipe.Name))
            : new Pressed(moved > 0, Texts.MovedSome.Say(isChinese, moved, takes.Count));
    }

    /// <summary>Whether the pot can take the batch without being emptied first.</summary>
    public static bool KeepsPot(Kitchen kitchen, Stove stove, int slots) =>
        kitchen.IsMultiPot && stove.Forecasts.Count > 0 &&
        stove.Forecasts.All(forecast => forecast.RecipeId != Recipe.DarkFood) && stove.Room >= slots;

    /// <summary>One slot per take, or its units when the stove counts by unit or the item is used by use.</summary>
    public static int Slots(Stove stove, IReadOnlyList<Take> takes) =>
        takes.Sum(take => stove.SlotsByUnit || take.IsByUse ? take.Units : 1);

    /// <summary>Takes what is left in the pot back out — to where it came from when known, else to the bag.</summary>
    private static bool EmptyPot(ICookGame game, Stove stove)
    {
        foreach (var stack in stove.Pot)
        {
            // When the origin is unknown or is the bag itself, the stack goes straight to the bag;
            // a failed move back to the origin also falls back to the bag.
            var from = game.OriginOf(stack.InstanceId);
            if (from is not { } ownerId || ownerId == stove.BagId || !game.MoveStack(stack.InstanceId, stove.WorkbenchId, ownerId))
            {
                if (!game.MoveStack(stack.InstanceId, stove.WorkbenchId, stove.BagId))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>Fills the stove's fuel only up to its free room.</summary>
    private static Pressed TopUp(ICookGame game, Stove stove, bool isChinese)
    {
        // Refusals are checked in order: no fuel slot, no free room, no preferred fuel, nothing in
        // stock.
        var fuel = stove.Fuel;
        if (fuel is null)
        {
            return No(Texts.NoFuelStove, isChinese);
        }

        if (fuel.Free == 0)
        {
            return No(Texts.FuelFull, isChinese);
        }

        if (fuel.Preferred.Count == 0)
        {
            return No(Texts.FuelByHand, isChinese);
        }

        if (fuel.Have == 0)
        {
            return No(Texts.NoFuelLeft, isChinese);
        }

        var added = 0;
        foreach (var stack in fuel.Stock)
        {
            // added counts across all stacks and stops at fuel.Free. With Free 5 and stacks of 3
            // and 4, three units come from the first stack and two from the second.
            for (var i = 0; i < stack.Count && added < fuel.Free; added++, i++)
            {
                // A refused add ends the whole top-up; fuel already added stays in and is
                // reported.
                if (!game.AddFuel(stove.FurnitureId, stack.InstanceId))
                {
                    return Topped(added, isChinese);
                }
            }
        }

        return Topped(added, isChinese);
    }

    /// <summary>
    /// Zero here means the very first add was refused.
    /// </summary>
    private static Pressed Topped(int added, bool isChinese) =>
        added == 0
            ? No(Texts.FuelRefused, isChinese)
            : new Pressed(true, Texts.FuelAdded.Say(isChinese, added));

    private static Pressed Add(ICookGame game, Kitchen kitchen, Stove stove, int itemId, bool isChinese)
    {
        // Only one unit is added, so any free room is enough.
        if (stove.Room == 0)
        {
            return No(Texts.PotFull, isChinese);
        }

        var stack = Advice.FreshFor(kitchen, itemId);
        if (stack is null)
        {
            return new Pressed(false, Texts.NoneLeft.Say(isChinese, kitchen.Book.ItemName(itemId)));
        }

        // Moves one unit from the stack's owner into the workbench; a result of 0 is reported as a
        // refused move.
        return game.MoveUnits(stack.InstanceId, stack.OwnerId, stove.WorkbenchId, 1) > 0
            ? new Pressed(true, Texts.Added.Say(isChinese, kitchen.Book.ItemName(itemId)))
            : No(Texts.MoveRefused, isChinese);
    }

    /// <summary>
    /// Pulls every spoiled serving of the wanted ingredient back out to the bag, then moves fresh ones in —
    /// but only after checking that enough fresh ones are there.
    /// </summary>
    private static Pressed SwapOut(ICookGame game, Kitchen kitchen, Stove stove, int itemId, bool isChinese)
    {
        var name = kitchen.Book.ItemName(itemId);
        // Only spoiled stacks of this exact item id are swapped; fresh stacks of the same item
        // stay in the pot.
        var spoiled = stove.Pot.Where(stack => stack.ItemId == itemId && stack.IsSpoiled).ToList();
        var count = spoiled.Sum(stack => stack.Count);
        if (count == 0)
        {
            return new Pressed(false, Texts.NothingSpoiled.Say(isChinese, name));
        }

        var fresh = kitchen.Stock.Where(stack => stack.ItemId == itemId);
        // Runs before anything leaves the pot, so a swap that cannot be covered changes nothing.
        // The plan is discarded here, and SwapIn plans again after the new read.
        if (Cover(Ordered(fresh, isSpoilingFirst: true), count) is null)
        {
            return new Pressed(false, Texts.NoneLeft.Say(isChinese, name));
        }

        // Spoiled stacks go to the bag, not back to their origin as EmptyPot does them. A failure
        // partway leaves the stacks moved so far in the bag.
        foreach (var stack in spoiled)
        {
            if (!game.MoveStack(stack.InstanceId, stove.WorkbenchId, stove.BagId))
            {
                return No(Texts.MoveRefused, isChinese);
            }
        }

        // Read again because both the pot and the kitchen stock have changed.
        return Reach(game, isChinese) switch
        {
            Reached.Open open => SwapIn(game, open.Kitchen, open.Stove, itemId, count, isChinese),
            Reached.Refused refused => refused.Pressed,
            _ => throw new InvalidOperationException("unknown reach"),
        };
    }

    /// <summary>Moves fresh servings in, those that spoil soonest first.</summary>
    private static Pressed SwapIn(ICookGame game, Kitchen kitchen, Stove stove, int itemId, int count, bool isChinese)
    {
        // Stock is ordered soonest-spoiling first whatever the player's setting, as SwapOut's
        // check assumed.
        var name = kitchen.Book.ItemName(itemId);
        var fresh = kitchen.Stock.Where(stack => stack.ItemId == itemId);
        var takes = Cover(Ordered(fresh, isSpoilingFirst: true), count);
        if (takes is null)
        {
            // Success stays true because the spoiled servings have already left the pot, even
            // though no fresh ones follow.
            return new Pressed(true, Texts.NoneLeft.Say(isChinese, name));
        }

        var moved = MoveIn(game, takes, stove.WorkbenchId);
        return new Pressed(true, moved == takes.Count
            ? Texts.Swapped.Say(isChinese, name)
            : Texts.MovedSome.Say(isChinese, moved, takes.Count));
    }

    /// <summary>
    /// Covers each wanted ingredient with kitchen stock, preferring whatever spoils sooner — or whatever
    /// keeps longest when that is not asked — taking several units from one package when it holds enough.
    /// Null when the kitchen cannot cover the recipe.
    /// </summary>
    public static IReadOnlyList<Take>? Plan(Kitchen kitchen, Recipe recipe, bool isSpoilingFirst)
    {
        // Instance ids already claimed by an earlier wanted ingredient, so one package never
        // covers two entries of the same recipe.
        var used = new HashSet<long>();
        var takes = new List<Take>();
        var fresh = kitchen.Stock.Where(stack => !stack.IsSpoiled && stack.Count > 0).ToList();

        foreach (var (acceptedId, units) in Finder.Wants(recipe))
        {
            var candidates = Finder
                .Matching(kitchen.Book, fresh, recipe.IsExact, acceptedId)
                .Where(stack => !used.Contains(stack.InstanceId));
            // Example: wanting 5 from matching stacks of 3 and 4 units gives takes of 3 and 2. One
            // wanted entry that cannot be covered makes the whole plan null.
            var cover = Cover(Ordered(candidates, isSpoilingFirst), units);
            if (cover is null)
            {
                return null;
            }

            foreach (var take in cover)
            {
                used.Add(take.InstanceId);
            }

            takes.AddRange(cover);
        }

        return takes;
    }

    private static IEnumerable<Stack> Ordered(IEnumerable<Stack> stacks, bool isSpoilingFirst)
    {
        // Spoiled and empty stacks are dropped whatever the caller passes in.
        var alive = stacks.Where(stack => !stack.IsSpoiled && stack.Count > 0);
        // A stack without HoursLeft counts as never spoiling: it comes last when spoiling soonest
        // goes first, and first otherwise.
        var byTime = isSpoilingFirst
            ? alive.OrderBy(stack => stack.HoursLeft ?? double.MaxValue)
            : alive.OrderByDescending(stack => stack.HoursLeft ?? double.MaxValue);
        // Ties are broken by instance id, so the same stock always gives the same order.
        return byTime.ThenBy(stack => stack.InstanceId);
    }

    /// <summary>
    /// Takes from each stack in order at most what is still wanted, and returns null when the
    /// stacks run out first; a want of 0 or less gives an empty list.
    /// </summary>
    private static List<Take>? Cover(IEnumerable<Stack> ordered, int want)
    {
        var takes = new List<Take>();
        var covered = 0;
        foreach (var stack in ordered)
        {
            if (covered >= want)
            {
                break;
            }

            var units = Math.Min(stack.Count, want - covered);
            // A Take records the stack's full Count next to the units to move, and IsByUse for
            // slot counting.
            takes.Add(new Take(stack.InstanceId, stack.OwnerId, stack.ItemId, stack.Count, units, stack.IsByUse));
            covered += units;
        }

        return covered < want ? null : takes;
    }

    /// <summary>Stops at the first package that does not move in full.</summary>
    internal static int MoveIn(ICookGame game, IReadOnlyList<Take> takes, long workbenchId)
    {
        // Moves take by take in plan order; takes moved before a short one stay moved.
        var moved = 0;
        foreach (var take in takes)
        {
            var taken = game.MoveUnits(take.InstanceId, take.OwnerId, workbenchId, take.Units);
            // A short move counts as a failure even when some of its units went in.
            if (taken < take.Units)
            {
                break;
            }

            moved++;
        }

        return moved;
    }

    /// <summary>What reaching the stove gave: the kitchen with an idle stove, or what to say instead.</summary>
    private abstract record Reached
    {
        /// <summary>
        /// The private constructor keeps Open and Refused the only kinds, though every switch on
        /// them still ends with a throwing default.
        /// </summary>
        private Reached()
        {
        }

        public sealed record Open(Kitchen Kitchen, Stove Stove) : Reached;

        public sealed record Refused(Pressed Pressed) : Reached;
    }

    private static Reached Reach(ICookGame game, bool isChinese)
    {
        // Arms match top to bottom: an idle stove is reached, a cooking stove gives Cooking, Ready
        // without a stove gives NoStove, NotReady passes its reason on, and anything else gives
        // NoGame.
        return game.Read() switch
        {
            CookRead.Ready { Kitchen: { Stove: { IsCooking: false } stove } kitchen } => new Reached.Open(kitchen, stove),
            CookRead.Ready { Kitchen: { Stove: { IsCooking: true } } } => new Reached.Refused(No(Texts.Cooking, isChinese)),
            CookRead.Ready => new Reached.Refused(No(Texts.NoStove, isChinese)),
            CookRead.NotReady notReady => new Reached.Refused(new Pressed(false, Texts.NotReady.Say(isChinese, notReady.Reason))),
            _ => new Reached.Refused(No(Texts.NoGame, isChinese)),
        };
    }

    /// <summary>
    /// Pick gives the phrase in the chosen language with no arguments filled in, unlike Say.
    /// </summary>
    private static Pressed No(Phrase phrase, bool isChinese) => new(false, phrase.Pick(isChinese));
}
