/*
 * One food type of the catalogue, the tag a recipe asks for when it takes any food of a kind.
 */
namespace CookingHub.Core;

/// <summary>One food type: its id, its name and its icon.</summary>
public sealed record FoodType(int Id, string Name, string? Icon)
{
    /// <summary>The type id of seasonings, the same number as <see cref="QualityRules.SeasoningType"/>.</summary>
    public const int Seasonings = 8;
}
