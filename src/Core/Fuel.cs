/*
 * Fuel state: free slots, clamped at zero, and total units across stacks.
 */
namespace CookingHub.Core;

public sealed record Fuel(int Slots, int Used, IReadOnlyCollection<int> Preferred, IReadOnlyList<Stack> Stock)
{
    public int Free => Math.Max(0, Slots - Used);
    public int Have => Stock.Sum(stack => stack.Count);
}
