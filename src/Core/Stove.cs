/*
 * Snapshot of one stove: capacity, pot stacks, accepted recipes, forecasts and fuel, with derived
 * cook time and free room.
 */
namespace CookingHub.Core;

public sealed record Stove(
    long FurnitureId, long WorkbenchId, long BagId,
    int MaxFood, bool IsHotPot, bool IsCooking, int QualityBonus,
    IReadOnlyCollection<int>? Allowed, IReadOnlyList<Stack> Pot,
    IReadOnlyList<Forecast> Forecasts,
    string Name = "", float SpeedRate = 1f, int HotPotSeconds = 0,
    Fuel? Fuel = null, bool SlotsByUnit = false)
{
    const int DefaultHotPotSeconds = 3600;

    /// <summary>
    /// Hot pots ignore the recipe and use a fixed time, 3600 unless HotPotSeconds is positive.
    /// Otherwise a non-positive rate counts as 1, so 120 s at rate 1.5 gives 80 s.
    /// </summary>
    public double CookSeconds(Recipe recipe) => IsHotPot
        ? (HotPotSeconds > 0 ? HotPotSeconds : DefaultHotPotSeconds)
        : recipe.CookSeconds / (SpeedRate > 0 ? SpeedRate : 1f);

    public int PotCount => Pot.Sum(stack => stack.Count);
    public int Room => Math.Max(0, MaxFood - Pot.Count);
    /// <summary>
    /// A null Allowed means every recipe is accepted.
    /// </summary>
    public bool Takes(int recipeId) => Allowed == null || Allowed.Contains(recipeId);
}
