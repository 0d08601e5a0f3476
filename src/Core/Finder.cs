/*
 * Decides which recipes the player can cook from fresh stock and why others can't be cooked. For
 * builds one FreshFood, keeps cookable recipes that pass Listed, and gives each exact recipe its
 * own entry. Tag recipes are folded into one entry per tag set. ForStove does the same per stove,
 * without folding. Both pass each recipe through Check, which compares wants with matching fresh
 * stacks, sets readiness, flags spoiling stock and, when ready, works out the perfect-quality
 * odds.
 */
namespace CookingHub.Core;

/// <summary>
/// Which dishes can be cooked right now, from the fresh ingredients alone.
/// </summary>
public static class Finder
{
    /// <summary>Ingredients with less than a day of freshness left show a warning mark.</summary>
    public const double SpoilingHours = 24;

    /// <summary>The tier the basic ingredients make.</summary>
    private const int PlainTier = 2;

    public static IReadOnlyList<Dish> For(Kitchen kitchen)
    {
        var fresh = new FreshFood(kitchen.Book, kitchen.Stock);
        var isListed = Listed(kitchen);
        // Listed is built once, and the predicate it returns is reused for every recipe.
        var cookable = Cookable(kitchen).Where(isListed).ToList();
        var dishes = new List<Dish>();

        foreach (var recipe in cookable.Where(recipe => recipe.IsExact))
        {
            dishes.Add(Check(kitchen, fresh, recipe, varies: false));
        }

        // One entry per tag combination, preferring the plain tier, the rest is shown expandable.
        foreach (var group in cookable.Where(recipe => !recipe.IsExact).GroupBy(recipe =>
                     string.Join(",", recipe.Tags.OrderBy(tag => tag))))
        {
            // The grouping key is the sorted tag list, so tags [5,3,3] and [3,5,3] both key
            // "3,3,5". Within a group the tier-2 recipe wins, and otherwise the lowest id wins.
            var recipe = group
                .OrderBy(recipe => recipe.Tier == PlainTier ? 0 : 1)
                .ThenBy(recipe => recipe.Id)
                .First();
            // Varies marks an entry that stands for more than one recipe.
            dishes.Add(Check(kitchen, fresh, recipe, varies: group.Count() > 1));
        }

        // Sorts by the Readiness enum order, then puts dishes using spoiling stock first, then
        // orders by name using ordinal comparison.
        return dishes
            .OrderBy(dish => dish.State)
            .ThenByDescending(dish => dish.UsesSpoiling)
            .ThenBy(dish => dish.Recipe.Name, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Builds a fresh FreshFood per call. The overload that takes one lets a caller share it across
    /// several stoves.
    /// </summary>
    public static IReadOnlyList<Dish> ForStove(Kitchen kitchen, Stove stove, bool isShowingUnlearned = false) =>
        ForStove(kitchen, stove, new FreshFood(kitchen.Book, kitchen.Stock), isShowingUnlearned);

    /// <inheritdoc cref="ForStove(Kitchen, Stove, bool)" />
    public static IReadOnlyList<Dish> ForStove(Kitchen kitchen, Stove stove, FreshFood fresh,
        bool isShowingUnlearned = false)
    {
        var isListed = Listed(kitchen);
        // When unlearned recipes are shown, they stay in the list but are marked isUnlearned.
        return Cookable(kitchen)
            .Where(recipe => stove.Takes(recipe.Id) && (isShowingUnlearned || isListed(recipe)))
            .OrderBy(recipe => recipe.Id)
            .Select(recipe => Check(kitchen, fresh, recipe, varies: false, isUnlearned: !isListed(recipe)))
            .ToList();
    }

    /// <summary>The odds for a plain cook, the run's pot and this stove.</summary>
    public static Odds? PlainOdds(Kitchen kitchen, Recipe recipe, int stoveBonus) =>
        recipe.HasOdds
            ? Quality.For(kitchen.Book.Rules, kitchen.Level, recipe, new PotMix(false, 0, stoveBonus))
            : null;

    /// <summary>Each ingredient kind and how many the dish wants of it, in the dish's own order, a tag repeated by count.</summary>
    public static IReadOnlyList<(int Id, int Count)> Wants(Recipe recipe) =>
        (recipe.IsExact ? recipe.Specific : recipe.Tags)
        .GroupBy(id => id)
        .Select(group => (group.Key, group.Count()))
        .ToList();

    /// <summary>Every recipe with ingredients, even the ones locked for this level, except Recipe.DarkFood.</summary>
    private static IEnumerable<Recipe> Cookable(Kitchen kitchen) =>
        kitchen.Book.Recipes.Values.Where(recipe => recipe.Id != Recipe.DarkFood && (recipe.IsExact || recipe.Tags.Count > 0));

    /// <summary>
    /// The recipes of every group that holds one the player has cooked or reached the level for.
    /// </summary>
    private static Func<Recipe, bool> Listed(Kitchen kitchen)
    {
        // One self-known recipe makes every recipe in its group listed.
        var knownGroups = new HashSet<int>(
            kitchen.Book.Recipes.Values.Where(recipe => IsSelfKnown(kitchen, recipe)).Select(recipe => recipe.GroupId));
        return recipe => knownGroups.Contains(recipe.GroupId);
    }

    /// <summary>
    /// A ShowLevel of 0 means the recipe is known only once it has been cooked.
    /// </summary>
    private static bool IsSelfKnown(Kitchen kitchen, Recipe recipe) =>
        kitchen.Cooked.Contains(recipe.Id)
        || recipe.ShowLevel > 0 && kitchen.Level >= recipe.ShowLevel;

    private static Dish Check(Kitchen kitchen, FreshFood fresh, Recipe recipe, bool varies, bool isUnlearned = false)
    {
        var needs = Wants(recipe).Select(want =>
        {
            // Have sums the counts of every matching fresh stack: the exact item for an exact
            // recipe, or any cookable item of that type for a tag.
            var have = fresh.Matching(recipe.IsExact, want.Id).Sum(stack => stack.Count);
            return new Need(want.Id, !recipe.IsExact, want.Count, have);
        }).ToList();

        // Locked is checked first, whatever the counts. Example: wants of 2 with 1 on hand and 1
        // with 0 on hand miss 2 in total, giving Short.
        var missing = needs.Sum(need => need.Missing);
        Readiness state;
        if (!recipe.IsUnlocked(kitchen.Level, kitchen.CraftUnlocked))
        {
            state = Readiness.Locked;
        }
        else if (missing is 1)
        {
            state = Readiness.MissingOne;
        }
        else
        {
            state = missing is 0 ? Readiness.Ready : Readiness.Short;
        }

        // Looks at every matching stack, including ones a cook might not use, and flags the dish
        // if any stack has 24 hours or less left.
        var spoils = needs.Any(need =>
            fresh.Matching(recipe.IsExact, need.Id).Any(stack => stack.HoursLeft <= SpoilingHours));

        // Without a stove the bonus is 0. The result is also null when the recipe has no odds.
        var perfect = state is Readiness.Ready
            ? PlainOdds(kitchen, recipe, kitchen.Stove?.QualityBonus ?? 0)?.Of(Tier.Perfect)
            : null;

        // IsNew holds until the recipe has been cooked once.
        return new Dish(recipe, varies, state, needs, IsNew: !kitchen.Cooked.Contains(recipe.Id), spoils, perfect, isUnlearned);
    }

    /// <summary>Stacks that count for one ingredient, by item id or by item type.</summary>
    public static IEnumerable<Stack> Matching(Cookbook book, IEnumerable<Stack> fresh, bool isItem, int id) =>
        fresh.Where(stack => isItem
            ? stack.ItemId == id
            : book.Items.TryGetValue(stack.ItemId, out var item) && item.CanCook && item.Type == id);
}
