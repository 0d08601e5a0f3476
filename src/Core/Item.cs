/*
 * One food or dish of the catalogue, as the config tables describe it.
 */
namespace CookingHub.Core;

/// <summary>
/// One item of the catalogue. <see cref="Type"/> is its food type id, <see cref="CanCook"/> whether
/// it goes into a pot, and <see cref="Gives"/> the five values a dish shows, or null when it has none.
/// </summary>
public sealed record Item(int Id, string Name, string? Icon, int Type, int Life, bool CanCook, IReadOnlyList<int>? Gives);
