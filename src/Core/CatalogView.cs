/*
 * Builds the catalog payload from a cookbook as three arrays ordered by id. Items are filtered to
 * those that can be cooked or that some recipe names among its Specific ids, which are gathered
 * into a set first. Each recipe's icon and dish id come from its outputs, through two helpers that
 * scan them in different orders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CookingHub.Core;

// The catalog's payload: food types, cookable or named items and recipes,
// each ordered by id.
public static class CatalogView
{
    public static string Write(Cookbook book) => Json.Object(json =>
    {
        json.WriteStartArray("types");
        foreach (var type in book.Types.OrderBy(type => type.Id))
        {
            json.WriteStartObject();
            json.WriteNumber("id", type.Id);
            json.WriteString("name", type.Name);
            json.WriteString("icon", type.Icon);
            json.WriteEndObject();
        }
        json.WriteEndArray();
        json.WriteStartArray("items");
        // The set holds the Specific ids of every recipe, so duplicates across recipes collapse.
        var named = new HashSet<int>(book.Recipes.Values.SelectMany(recipe => recipe.Specific));
        foreach (var item in book.Items.Values.Where(item => item.CanCook || named.Contains(item.Id)).OrderBy(item => item.Id))
        {
            json.WriteStartObject();
            json.WriteNumber("id", item.Id);
            json.WriteString("name", item.Name);
            json.WriteString("icon", item.Icon);
            json.WriteNumber("type", item.Type);
            // season is true exactly when the item's type is FoodType.Seasonings.
            json.WriteBoolean("season", item.Type == FoodType.Seasonings);
            // Left out when the item has none.
            if (item.Gives is not null)
            {
                json.WriteStartArray("gives");
                foreach (var id in item.Gives) json.WriteNumberValue(id);
                json.WriteEndArray();
            }
            json.WriteEndObject();
        }
        json.WriteEndArray();
        json.WriteStartArray("recipes");
        foreach (var recipe in book.Recipes.Values.OrderBy(recipe => recipe.Id))
        {
            json.WriteStartObject();
            json.WriteNumber("id", recipe.Id);
            json.WriteString("name", recipe.Name);
            json.WriteString("icon", DishIcon(book, recipe));
            json.WriteNumber("dish", NamedDish(recipe));
            json.WriteEndObject();
        }
        json.WriteEndArray();
    });

    // The first real output among the tiers 1, 2, 3 and then 0; zero when
    // there is none.
    private static int NamedDish(Recipe recipe) => new[] { 1, 2, 3, 0 }
        .Where(tier => tier < recipe.Outputs.Count)
        .Select(tier => recipe.Outputs[tier])
        .FirstOrDefault(id => id > 0);

    /// <summary>
    /// Outputs are scanned from last to first, taking the first icon of an output found in the
    /// items. The result is null when no output matches or every match has a null icon. For
    /// example, outputs [5, 9, 0] check 0 first, then 9, and return 9's icon when 0 isn't an item.
    /// </summary>
    private static string? DishIcon(Cookbook book, Recipe recipe) => recipe.Outputs.AsEnumerable().Reverse()
        .Select(id => book.Items.TryGetValue(id, out var item) ? item.Icon : null)
        .FirstOrDefault(icon => icon is not null);
}
