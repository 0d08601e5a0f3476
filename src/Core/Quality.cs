/*
 * Works out the chance of each quality tier for a dish. For gathers the bonus parts, walks every
 * roll from the level's floor to 100, grades each clamped score with TierOf, and divides the tier
 * counts by the number of rolls. SeasoningBonus supplies the seasoning part, and Odds holds the
 * result for the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

// One bonus added to every roll; `Count` is how many seasonings a seasoning bonus stands for.
public readonly record struct Part(PartKind Kind, int Value, int Count = 0);

// What goes into one pot besides the recipe itself.
public readonly record struct PotMix(bool HasSpoiled, int Seasonings, int StoveBonus);

// What a dish can come out as: the lowest roll at the cook's level, the bonuses added to every roll,
// the chance of each tier, and the score the lowest roll lands on.
public sealed record Odds(int Floor, IReadOnlyList<Part> Parts, IReadOnlyList<double> Chances, int Lowest)
{
    public int Bonus => Parts.Sum(part => part.Value);

    public double Of(Tier tier) => Chances[(int)tier];
}

// What a finished dish is graded at, and where the grade comes from, so the panel can say what a pot
// will be worth.
//
// The game rolls up to 100 and adds the same bonuses on every run, so the bonuses - and the tier each
// roll would land on - are the whole of it.
public static class Quality
{
    private const int Top = 100;

    // The chance of each tier: every roll from the level's floor up to the top, equally likely, with
    // the bonuses added and the score held within 0..100.
    public static Odds For(QualityRules rules, int level, Recipe recipe, PotMix mix)
    {
        var floor = rules.Floor(level);
        var parts = Parts(rules, recipe, mix);
        var bonus = parts.Sum(part => part.Value);
        // Four slots, indexed by the tier numbers 0 to 3 that TierOf returns.
        var counts = new int[4];
        for (var roll = floor; roll <= Top; roll++)
        {
            counts[(int)TierOf(recipe.QualityMap, Score(roll, bonus))]++;
        }

        // Rolls run from the floor to 100 inclusive, so a floor of 40 gives 61 rolls, and each
        // chance is its count over 61.
        double rolls = Top + 1 - floor;
        return new Odds(floor, parts, counts.Select(count => count / rolls).ToList(), Score(floor, bonus));
    }

    // The highest rung of the recipe's map that the score reaches. A map short of four rungs grades
    // everything Normal.
    public static Tier TierOf(IReadOnlyList<int> qualityMap, int score)
    {
        if (qualityMap.Count < 4)
        {
            return Tier.Normal;
        }

        // Walks down from the top rung until the score reaches one: with map 0, 30, 60, 90, a
        // score of 75 lands on tier 2, and anything under the second rung gets tier 0.
        var tier = (int)Tier.Perfect;
        while (tier > 0 && score < qualityMap[tier])
        {
            tier--;
        }

        return (Tier)tier;
    }

    // The first seasoning adds `SeasoningFirst`, every further one `SeasoningRatio` times the one before.
    public static int SeasoningBonus(QualityRules rules, int seasonings)
    {
        var total = 0f;
        var step = rules.SeasoningFirst;
        for (var index = 0; index < seasonings; index++)
        {
            total += step;
            step *= rules.SeasoningRatio;
        }

        // With a first bonus of 10 and a ratio of 0.5, three seasonings sum to 17.5, which rounds
        // to even as 18.
        return (int)Math.Round(total, MidpointRounding.ToEven);
    }

    private static List<Part> Parts(QualityRules rules, Recipe recipe, PotMix mix)
    {
        // Exactly one of Rotten or Fresh always comes first, so the list is never empty.
        var parts = new List<Part> { mix.HasSpoiled ? new Part(PartKind.Rotten, rules.Rotten) : new Part(PartKind.Fresh, rules.Fresh) };
        if (mix.Seasonings > 0)
        {
            parts.Add(new Part(PartKind.Seasoning, SeasoningBonus(rules, mix.Seasonings), mix.Seasonings));
        }

        if (recipe.IsExact)
        {
            parts.Add(new Part(PartKind.Exact, rules.Exact));
        }

        // Any non-zero stove bonus, negative ones included, is listed; a zero bonus is left out.
        if (mix.StoveBonus != 0)
        {
            parts.Add(new Part(PartKind.Stove, mix.StoveBonus));
        }

        return parts;
    }

    private static int Score(int roll, int bonus) => Math.Clamp(roll + bonus, 0, Top);
}
