/*
 * The stock's fresh stacks, taken once so several dishes can look through the same ones.
 */
namespace CookingHub.Core;

/// <summary>The stacks of the stock that are neither spoiled nor empty.</summary>
public sealed class FreshFood
{
    private readonly Cookbook _book;
    private readonly IReadOnlyList<Stack> _fresh;

    public FreshFood(Cookbook book, IReadOnlyList<Stack> stock)
    {
        _book = book;
        _fresh = stock.Where(stack => !stack.IsSpoiled && stack.Count > 0).ToList();
    }

    /// <summary>The fresh stacks that count for one ingredient: by item id when exact, else by cookable item type.</summary>
    public IEnumerable<Stack> Matching(bool isExact, int id) => Finder.Matching(_book, _fresh, isExact, id);
}
