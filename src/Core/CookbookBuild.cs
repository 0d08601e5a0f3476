/*
 * Builds a cookbook as a frame-by-frame enumerator: the caller advances it once per frame, and
 * each value says whether reading has begun. Recipes are read before items because every item read
 * gets the set of all recipe outputs, and done runs only if the caller enumerates to the end.
 */
using System;
using System.Collections.Generic;

namespace CookingHub.Core;

// Reads a cookbook across frames: `yield return false` until the book's
// icons are in, then `true` after each step while reading. At the end the
// finished book is handed to `done`.
// Pure: nothing here touches a game object.
public static class CookbookBuild
{
    public static IEnumerable<bool> Steps(
        Func<bool> areIconsIn,
        Func<IReadOnlyList<int>> recipeIds, Func<int, Recipe?> recipeOf,
        Func<IReadOnlyList<int>> itemIds, Func<int, IReadOnlySet<int>, Item?> itemOf,
        Func<IReadOnlyList<FoodType>> typesOf, Func<QualityRules> rulesOf,
        Action<Cookbook> done)
    {
        // Waits with no limit; each false costs one advance.
        while (!areIconsIn())
        {
            yield return false;
        }

        var recipes = new Dictionary<int, Recipe>();
        IReadOnlyList<int> recipeList = recipeIds();
        yield return true;
        foreach (int recipeId in recipeList)
        {
            Recipe? recipe = recipeOf(recipeId);
            if (recipe != null)
            {
                // Keyed by the recipe's own Id, so a repeated ID overwrites the earlier entry, and
                // null results are skipped.
                recipes[recipe.Id] = recipe;
            }
            yield return true;
        }

        // The book's own outputs, passed along with each item read.
        var outputs = new HashSet<int>();
        foreach (Recipe recipe in recipes.Values)
        {
            outputs.UnionWith(recipe.Outputs);
        }

        var items = new Dictionary<int, Item>();
        IReadOnlyList<int> itemList = itemIds();
        yield return true;
        foreach (int itemId in itemList)
        {
            Item? item = itemOf(itemId, outputs);
            if (item != null)
            {
                items[item.Id] = item;
            }
            yield return true;
        }

        IReadOnlyList<FoodType> types = typesOf();
        yield return true;
        // rulesOf is called here, in the same advance as done.
        done(new Cookbook(items, recipes, types, rulesOf()));
    }
}
