/*
 * Holds the recipe and quality-rule models. A recipe reports its dish group (its own id when
 * ungrouped), whether it takes exact inputs, and whether quality odds apply. It is unlocked either
 * by reaching its cook level or by being in an explicit unlocked set. Quality rules map a cook
 * level to a quality floor.
 */
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

/// <summary>
/// One recipe. It is an exact-input recipe when <see cref="Specific"/> lists item ids.
/// </summary>
public sealed record Recipe(
    int Id,
    string Name,
    IReadOnlyList<int> Specific,
    IReadOnlyList<int> Tags,
    int Tier,
    IReadOnlyList<int> QualityMap,
    /// <summary>
    /// Global cook level required. 0 or less when the recipe unlocks separately; <see cref="IsUnlocked"/>.
    /// </summary>
    int CraftLevel,
    int ShowLevel,
    int CookSeconds,
    IReadOnlyList<int> Outputs,
    /// <summary>
    /// Nonzero when this id is one variant of a larger dish. 0 is a dish of its own.
    /// </summary>
    int Group = 0)
{
    /// <summary>
    /// The one recipe id that HasOdds always rejects, whatever its quality map holds.
    /// </summary>
    public const int DarkFood = 100;

    /// <summary>The dish group, or the recipe's own id when it has none.</summary>
    public int GroupId => Group != 0 ? Group : Id;

    public bool IsExact => Specific.Count > 0;

    /// <summary>
    /// Odds need at least four quality-map entries, so a three-entry map gives false even for other
    /// ids.
    /// </summary>
    public bool HasOdds => Id != DarkFood && QualityMap.Count >= 4;

    /// <summary>
    /// True when this id is cookable at the player's cook level; a recipe without a cook level must be in
    /// <paramref name="craftUnlocked"/>.
    /// </summary>
    public bool IsUnlocked(int level, IReadOnlyCollection<int> craftUnlocked) =>
        CraftLevel <= 0 ? craftUnlocked.Contains(Id) : level >= CraftLevel;
}

public sealed record QualityRules(
    int Fresh,
    int Rotten,
    float SeasoningFirst,
    float SeasoningRatio,
    int Exact,
    IReadOnlyDictionary<int, int> Floors)
{
    public const int SeasoningType = 8;

    /// <summary>
    /// An exact key wins; otherwise the largest value among keys at or below the level is used, and
    /// 0 when none exist. With Shipped, level 7 has no key, all keys 0 to 5 qualify, and the result
    /// is 70; level -1 gives 0.
    /// </summary>
    public int Floor(int level) => Floors.TryGetValue(level, out var value)
        ? value
        : Floors.Where(pair => pair.Key <= level).Select(pair => pair.Value).DefaultIfEmpty(0).Max();

    public static readonly QualityRules Shipped = new(10, -20, 18, 0.5f, 10,
        new Dictionary<int, int> { [0] = 0, [1] = 10, [2] = 25, [3] = 40, [4] = 55, [5] = 70 });
}
