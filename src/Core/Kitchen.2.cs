/*
 * Player's kitchen state: cookbook, level, cooked and unlocked recipes, stock and stove.
 */
namespace CookingHub.Core;

public sealed record Kitchen(
    Cookbook Book,
    int Level,
    IReadOnlyCollection<int> Cooked,
    IReadOnlyCollection<int> CraftUnlocked,
    IReadOnlyList<Stack> Stock,
    Stove Stove,
    int MultiPotLevel = ShippedMultiPotLevel)
{
    public const int ShippedMultiPotLevel = 3;

    /// <summary>
    /// Multi-pot cooking starts at MultiPotLevel, 3 unless overridden, so level 2 gives false.
    /// </summary>
    public bool IsMultiPot => Level >= MultiPotLevel;
}
