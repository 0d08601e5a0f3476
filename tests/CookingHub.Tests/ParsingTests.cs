/*
 * What the plugin reads from the game: the forecast list, the last-cooked record it keeps from
 * the stove it is shown, and the web icon a config icon name stands for.
 */
using CookingHub.Core;
using Xunit;
using static CookingHub.Tests.Make;

namespace CookingHub.Tests;

public class ParsingTests
{
    [Fact]
    public void Forecasts_ReadsIdsAndFlagsAMissingFlagAsFalse()
    {
        // Fields the forecast does not use, such as Level and Name, are ignored. A missing IsExact
        // or IsKnown reads as false, which gives (1, true, false) and (5, false, true).
        var forecasts = Forecasts.Parse("""[{"RecipeId":1,"IsExact":true,"Level":2},{"Name":"x","RecipeId":5,"IsKnown":true}]""");

        Assert.Equal(new[] { new Forecast(1, true, false), new Forecast(5, false, true) }, forecasts);
    }

    /// <summary>
    /// Null and empty text both give an empty list rather than an error.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void Forecasts_OfNoTextAreEmpty(string? json) => Assert.Empty(Forecasts.Parse(json));

    [Fact]
    public void LastCooked_TurnsThePendingRecipeIntoWhatTheStoveCooked()
    {
        // The dark-food forecast comes first but is passed over, so recipe 5 becomes the pending
        // dish.
        var idle = Stove(forecasts: new[] { new Forecast(Recipe.DarkFood, false, true), new Forecast(5, true, true), new Forecast(6, true, true) });

        // Watching the idle stove only notes 5 as pending; nothing counts as cooked yet.
        var waiting = LastCooked.None.See(idle);
        // Seeing the same stove cooking moves 5 from pending to what that stove last cooked.
        var cooking = waiting.See(idle with { IsCooking = true });
        // Seeing no stove clears the watched stove and keeps the record.
        var closed = cooking.See(null);

        Assert.Equal((StoveId, 5, (int?)null), (waiting.WatchedId, waiting.Pending, waiting.For(StoveId)));
        Assert.Equal((StoveId, (int?)null, 5), (cooking.WatchedId, cooking.Pending, cooking.For(StoveId)));
        Assert.Equal(((long?)null, (int?)null, 5), (closed.WatchedId, closed.Pending, closed.For(StoveId)));
    }

    [Fact]
    public void LastCooked_KeepsEachStoveApart()
    {
        var first = Stove(forecasts: new[] { new Forecast(5, true, true) });
        var second = Stove(forecasts: new[] { new Forecast(6, true, true) }, id: 1);
        // The first stove is watched idle and then seen cooking, so 5 is recorded for it.
        var cooked = LastCooked.None.See(first).See(first with { IsCooking = true });

        // The second stove is seen cooking without having been watched idle: it gets nothing.
        var last = cooked.See(second).See(first).See(second with { IsCooking = true });

        // The second stove was never watched idle, so it records nothing. Seeing it cooking leaves
        // the first stove's 5 untouched.
        Assert.Equal(((int?)5, (int?)null), (last.For(StoveId), last.For(1)));
    }

    [Theory]
    [InlineData("Res/food/Rice", "Res/food/rice.png")]
    [InlineData("UI/Icons/rice.png", "Res/food/rice.png")]
    [InlineData("rice", "Res/food/rice.png")]
    [InlineData(@"UI\Icons\PORK.PNG", "Res/ui/Pork.png")]
    [InlineData("Res/food/fish", null)]
    [InlineData(null, null)]
    public void IconIndex_ResolvesTheFileNamedLikeTheLastPart(string? name, string? expected)
    {
        // One path uses backslashes. Resolve matches the last part of the name with any folder or
        // extension and any case, and returns the indexed path with forward slashes, or null when
        // no file or no name matches.
        var icons = IconIndex.Build(new[] { "Res/food/rice.png", @"Res\ui\Pork.png" });

        Assert.Equal(expected, icons.Resolve(name));
    }
}
