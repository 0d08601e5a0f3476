/*
 * Runs one pass of the stove queues. Run walks the idle stoves, reads the kitchen again before
 * each one, and asks Turn for a QueueTurn. Turn checks for heat, gets the dishes from NextDishes,
 * and moves each dish's food onto the workbench with CookRun.MoveIn. It then either reports an
 * open pot as loaded or asks the game to start the pot with the ids from StartIds. NextDishes
 * plans against a Reservation built from the whole queue, so a dish only gets food that earlier
 * stoves and earlier dishes leave. Run carries the queue value through the loop, so each later
 * stove sees it already shortened.
 */
using System.Linq;

namespace CookingHub.Core;

/// <summary>
/// What one stove gets from one pass over its queue.
///
/// Every dish is paid for the moment it is planned, against what is still unspoken for.
/// </summary>
public static class QueueCook
{
    /// <summary>
    /// One pass over the idle stoves that have dishes queued. The kitchen is read again before every
    /// pot, and only the dishes a pot took are taken off its queue.
    ///
    /// A dish the turn cannot lay out waits, and the ones behind it still cook.
    /// </summary>
    public static IReadOnlyList<QueueTurn> Run(ICookGame game, IReadOnlyList<IdleStove> idleStoves, CookQueue queue, bool isSpoilingFirst, bool isChinese)
    {
        var turns = new List<QueueTurn>();

        foreach (var idle in idleStoves)
        {
            // A stove with nothing queued is skipped before a read is spent on it.
            if (queue.For(idle.Stove.FurnitureId).Count == 0)
            {
                continue;
            }

            // One read before every pot: the food a pot leaves the pantry is gone from the next.
            if (game.Read() is not CookRead.Ready ready)
            {
                // Any read other than Ready ends the whole pass. Stoves not yet reached keep their
                // queues for the next pass, and the turns already made are still returned.
                break;
            }

            // Turn gets the queue as it stands after earlier stoves' removals, so its reservation
            // no longer counts dishes that other pots have already taken.
            var turn = Turn(game, ready.Kitchen, idle, queue, isSpoilingFirst, isChinese);

            // Claim only what the pot took.
            foreach (var recipeId in turn.RecipeIds)
            {
                // The queue Remove returns replaces the old one. A Waiting turn carries no ids, so
                // its dishes stay queued, and a partly loaded pot frees only the dishes that fully
                // went in.
                queue = queue.Remove(turn.StoveId, recipeId);
            }

            turns.Add(turn);
        }

        return turns;
    }

    /// <summary>
    /// The dishes one stove cooks next and the food each needs, in queue order. One dish for a dome and
    /// as many as fit for a multi pot.
    ///
    /// A dish that is unknown, no longer cookable, for a pot this one is not, or too big for what is
    /// left of the pot is skipped rather than stopping the queue.
    /// </summary>
    public static IReadOnlyList<(Recipe Recipe, IReadOnlyList<Take> Takes)> NextDishes(Kitchen kitchen, Stove stove, CookQueue queue, bool isSpoilingFirst)
    {
        // The reservation covers every stove's queue, this one included. This stove's SlotsByUnit
        // decides how each seat's takes are subtracted from the pantry, for all of the queues.
        var reservation = Reservation.Of(kitchen, queue, isSpoilingFirst, stove.SlotsByUnit);
        var queued = queue.For(stove.FurnitureId);
        var dishes = new List<(Recipe, IReadOnlyList<Take>)>();
        // Sums the slots of the dishes already chosen for this pot, which is what keeps a multi
        // pot within MaxFood.
        var adding = 0;

        for (var index = 0; index < queued.Count; index++)
        {
            // Seats are looked up by position in this stove's queue, the same order Reservation.Of
            // used, so a recipe queued twice still gets two separate seats.
            var takes = reservation.For(stove.FurnitureId, index);

            // A null seat means the dish had no plan or was not cookable when reserved. CanCook
            // then adds the stove's own checks on the recipe and its slot count.
            if (takes is null || !kitchen.Book.Recipes.TryGetValue(queued[index], out var recipe) || !CanCook(kitchen, stove, recipe, takes))
            {
                continue;
            }

            var slots = CookRun.Slots(stove, takes);

            // With MaxFood 4 and dishes of 2, 3 and 2 slots, the first brings adding to 2. The
            // second would make 5 and is skipped, and the third fills the pot to 4.
            if (adding + slots > stove.MaxFood)
            {
                continue;
            }

            dishes.Add((recipe, takes));
            adding += slots;

            // A dome cooks one dish at a time.
            if (!kitchen.IsMultiPot)
            {
                break;
            }
        }

        return dishes;
    }

    /// <summary>Every id worth trying for one wanted dish: an exact dish alone, otherwise the dish first, then the others of its tag family, lowest tier first.</summary>
    public static IReadOnlyList<int> StartIds(Cookbook book, Recipe recipe)
    {
        if (recipe.IsExact)
        {
            return new[] { recipe.Id };
        }

        // Tags are sorted before joining, so recipes match when they carry the same set of tags in
        // any order: tags b and a give the key "a,b".
        var tags = TagKey(recipe);

        // The wanted recipe is left out here because it goes first below, and an exact recipe
        // never joins another dish's family.
        var family = book.Recipes.Values
            .Where(other => other.Id != recipe.Id && !other.IsExact && TagKey(other) == tags)
            .OrderBy(other => other.Tier)
            .ThenBy(other => other.Id)
            .Select(other => other.Id);

        return new[] { recipe.Id }.Concat(family).ToList();
    }

    /// <summary>
    /// Every id worth trying for a pot's dishes. Exact recipes go first.
    /// </summary>
    public static IReadOnlyList<int> StartIds(Cookbook book, IReadOnlyList<Recipe> recipes)
    {
        // OrderBy is stable, so exact recipes come first and each group keeps its pot order. Ids
        // may repeat when two dishes share a family or one dish is loaded twice.
        return recipes
            .OrderBy(recipe => recipe.IsExact ? 0 : 1)
            .SelectMany(recipe => StartIds(book, recipe))
            .ToList();
    }

    /// <summary>A pot's queued dishes, 'Fresh Fruit Salad x3, Potato Bake'.</summary>
    public static string Names(IReadOnlyList<Recipe> recipes, bool isChinese)
    {
        var separator = isChinese ? "、" : ", ";

        // Groups keep the order of their first appearance, so Salad, Bake, Salad reads 'Salad x2,
        // Bake'.
        return string.Join(separator, recipes.GroupBy(recipe => recipe.Id).Select(group => group.Count() > 1 ? $"{group.First().Name} x{group.Count()}" : group.First().Name));
    }

    /// <summary>
    /// Returns Waiting with no ids when nothing can be loaded, and otherwise Loaded, Started or
    /// NotStarted with the ids of the dishes whose food fully went in.
    /// </summary>
    private static QueueTurn Turn(ICookGame game, Kitchen kitchen, IdleStove idle, CookQueue queue, bool isSpoilingFirst, bool isChinese)
    {
        var stove = idle.Stove;

        // Without heat nothing is moved, so both the pantry and the queue stay as they were.
        if (!idle.HasHeat)
        {
            return Wait(stove, Texts.QueueNoHeat.Say(isChinese, stove.Name));
        }

        var dishes = NextDishes(kitchen, stove, queue, isSpoilingFirst);

        // Empty when NextDishes skipped every queued dish, whether for lack of food, fit or stove
        // support.
        if (dishes.Count == 0)
        {
            return Wait(stove, Texts.QueueShort.Say(isChinese, stove.Name));
        }

        var recipes = new List<Recipe>();

        foreach (var (recipe, takes) in dishes)
        {
            // The number returned is compared with takes.Count to tell a whole dish from a partial
            // one.
            var moved = CookRun.MoveIn(game, takes, stove.WorkbenchId);

            if (moved < takes.Count)
            {
                // When the very first dish goes in only partly, the turn waits and reports the
                // counts, for example 2 of 3. Its recipe is not claimed from the queue.
                if (recipes.Count > 0)
                {
                    // Part of a pot is already loaded; the rest of the queue waits a pass.
                    break;
                }

                return Wait(stove, Texts.MovedSome.Say(isChinese, moved, takes.Count));
            }

            recipes.Add(recipe);
        }

        var recipeIds = recipes.Select(recipe => recipe.Id).ToList();
        var names = Names(recipes, isChinese);

        // An open pot is only filled; game.Start is not called for it.
        if (idle.IsOpen)
        {
            return new QueueTurn(stove.FurnitureId, QueueStep.Loaded, recipeIds, Texts.Starting.Say(isChinese, names));
        }

        // A false result from Start still carries the ids, so Run removes those dishes from the
        // queue, because their food is already in the pot.
        if (!game.Start(stove.FurnitureId, StartIds(kitchen.Book, recipes)))
        {
            return new QueueTurn(stove.FurnitureId, QueueStep.NotStarted, recipeIds, Texts.QueueNotStarted.Say(isChinese, names, stove.Name));
        }

        return new QueueTurn(stove.FurnitureId, QueueStep.Started, recipeIds, Texts.QueueStarted.Say(isChinese, names, stove.Name));
    }

    private static bool CanCook(Kitchen kitchen, Stove stove, Recipe recipe, IReadOnlyList<Take> takes)
    {
        // Repeats the id and unlock checks of Reservation.IsCookable, then requires that the stove
        // takes the recipe and holds its slots.
        return recipe.Id != Recipe.DarkFood && recipe.IsUnlocked(kitchen.Level, kitchen.CraftUnlocked) && stove.Takes(recipe.Id) && CookRun.Slots(stove, takes) <= stove.MaxFood;
    }

    private static string TagKey(Recipe recipe)
    {
        return string.Join(",", recipe.Tags.OrderBy(tag => tag));
    }

    private static QueueTurn Wait(Stove stove, string message)
    {
        return new QueueTurn(stove.FurnitureId, QueueStep.Waiting, Array.Empty<int>(), message);
    }
}
