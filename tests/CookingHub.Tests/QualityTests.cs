/*
 * Quality: the tier a score reaches, the seasoning bonus, the odds of each tier, and the seasoning
 * Advice suggests.
 */
using CookingHub.Core;
using Xunit;
using static CookingHub.Tests.Make;

namespace CookingHub.Tests;

public class QualityTests
{
    [Theory]
    [InlineData(new[] { 0, 30, 60, 90 }, 29, Tier.Fail)]
    [InlineData(new[] { 0, 30, 60, 90 }, 30, Tier.Normal)]
    [InlineData(new[] { 0, 30, 60, 90 }, 75, Tier.Good)]
    [InlineData(new[] { 0, 30, 60, 90 }, 90, Tier.Perfect)]
    [InlineData(new[] { 0, 30, 60 }, 100, Tier.Normal)]  // a map short of four rungs grades all Normal
    public void TierOf_IsTheHighestRungReached(int[] map, int score, Tier expected) =>
        Assert.Equal(expected, Quality.TierOf(map, score));

    [Theory]
    [InlineData(18f, 0.5f, 0, 0)]
    [InlineData(18f, 0.5f, 1, 18)]
    [InlineData(18f, 0.5f, 3, 32)]  // 18 + 9 + 4.5
    [InlineData(11f, 0.5f, 2, 16)]  // 16.5 rounds to even
    public void SeasoningBonus_ShrinksByTheRatioForEachFurtherSeasoning(float first, float ratio, int seasonings, int expected)
    {
        var rules = QualityRules.Shipped with { SeasoningFirst = first, SeasoningRatio = ratio };

        Assert.Equal(expected, Quality.SeasoningBonus(rules, seasonings));
    }

    /// <summary>Level 3 floors rolls at 40, so 61 rolls from 40 to 100 each count once.</summary>
    [Theory]
    [InlineData(false, true, 0, 0, new[] { 0, 0, 30, 31 }, 60)]     // fresh +10, exact +10
    [InlineData(true, false, 0, 0, new[] { 10, 30, 21, 0 }, 20)]    // spoiled -20
    [InlineData(false, false, 1, 5, new[] { 0, 0, 17, 44 }, 73)]    // fresh +10, seasoning +18, stove +5, held at 100
    public void For_CountsEveryRollFromTheFloorWithTheBonusesAdded(bool hasSpoiled, bool isExact, int seasonings, int stoveBonus,
        int[] rolls, int lowest)
    {
        var recipe = isExact ? Exact(1, Rice) : Tagged(1, 2, Grain);

        var odds = Quality.For(QualityRules.Shipped, 3, recipe, new PotMix(hasSpoiled, seasonings, stoveBonus));

        Assert.Equal(40, odds.Floor);
        Assert.Equal(rolls.Select(count => count / 61.0), odds.Chances);
        Assert.Equal(lowest, odds.Lowest);
    }

    [Fact]
    public void Advice_SuggestsTheSeasoningSpoilingSoonestThatIsNotInThePot()
    {
        var stove = Stove(pot: new[] { Food(9, Salt, owner: Workbench) }, forecasts: new[] { new Forecast(1, true, true) })
            with { Fuel = new Fuel(2, 1, Array.Empty<int>(), Array.Empty<Stack>()) };
        var kitchen = KitchenOf(new[] { Exact(1, Rice) },
            new[] { Food(1, Salt, hours: 1), Food(2, Sugar, hours: 30), Food(3, Pepper, hours: 20), Food(4, Rice) }, 3, stove);

        var nudge = Assert.Single(Advice.For(kitchen, stove).Nudges);

        Assert.Equal((NudgeKind.Season, Pepper), (nudge.Kind, nudge.ItemId));
        // A second seasoning adds 9, so Perfect starts at roll 43 instead of 52: 9 more rolls of 61.
        Assert.Equal(9 / 61.0, nudge.PerfectGain!.Value, 9);
    }
}
