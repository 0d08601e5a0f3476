/*
 * Records holding one ingredient's want against stock, a dish's cooking standing with totals, and
 * the player's kitchen state: cookbook, level, cooked and unlocked recipes, stock and stove.
 */
namespace CookingHub.Core;

/// <summary>Each ingredient of a dish and how many of it the dish needs, a tag repeated by how many times it lists it.</summary>
public sealed record Need(int Id, bool IsType, int Want, int Have)
{
    /// <summary>
    /// Surplus never offsets: want 3 with 5 on hand gives 0.
    /// </summary>
    public int Missing => Math.Max(0, Want - Have);
}

/// <summary>A dish and how the grid currently stands toward cooking it.</summary>
public sealed record Dish(
    Recipe Recipe,
    bool Varies,
    Readiness State,
    IReadOnlyList<Need> Needs,
    bool IsNew,
    bool UsesSpoiling,
    double? Perfect,
    bool IsUnlearned = false)
{
    public int Missing => Needs.Sum(need => need.Missing);
}

public sealed record Kitchen(
    Cookbook Book,
    int Level,
    IReadOnlyCollection<int> Cooked,
    IReadOnlyCollection<int> CraftUnlocked,
    IReadOnlyList<Stack> Stock,
    Stove Stove,
    int MultiPotLevel = Kitchen.ShippedMultiPotLevel)
{
    public const int ShippedMultiPotLevel = 3;

    /// <summary>
    /// Multi-pot cooking starts at MultiPotLevel, 3 unless overridden, so level 2 gives false.
    /// </summary>
    public bool IsMultiPot => Level >= MultiPotLevel;
}
