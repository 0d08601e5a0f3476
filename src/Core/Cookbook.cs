/*
 * Bundles items, recipes, food types and quality rules into one value with id lookups. None of the
 * lookups throws on an unknown id; each falls back to a fixed result instead. Stack records an
 * item stack with its owner, place and spoilage state.
 */
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

/// <summary>
/// The cooking data in one immutable value.
/// </summary>
public sealed record Cookbook(
    IReadOnlyDictionary<int, Item> Items,
    IReadOnlyDictionary<int, Recipe> Recipes,
    IReadOnlyList<FoodType> Types,
    QualityRules Rules)
{
    /// <summary>the item's name; <c>#id</c> for an unknown one</summary>
    public string ItemName(int id) => Items.TryGetValue(id, out var item) ? item.Name : $"#{id}";

    /// <summary>
    /// An unknown item id gives type 0, so it looks the same as an item whose stored type is 0.
    /// </summary>
    public int TypeOf(int itemId) => Items.TryGetValue(itemId, out var item) ? item.Type : 0;

    /// <summary>a food type's name; <c>#id</c> for an unknown one</summary>
    public string TypeName(int typeId) => Types.FirstOrDefault(type => type.Id == typeId)?.Name ?? $"#{typeId}";
}

/// <summary>
/// One item stack.
/// </summary>
public sealed record Stack(
    long InstanceId,
    int ItemId,
    int Count,
    long OwnerId,
    string Place,
    double? HoursLeft,
    bool IsSpoiled,
    bool IsByUse = false);
