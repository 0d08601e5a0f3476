/*
 * Finder: how ready each dish is from fresh stock, which dishes are listed, and how tag recipes fold.
 */
using CookingHub.Core;
using Xunit;
using static CookingHub.Tests.Make;

namespace CookingHub.Tests;

public class FinderTests
{
    [Theory]
    [InlineData(2, 1, 1, Readiness.Ready)]
    [InlineData(1, 1, 1, Readiness.MissingOne)]
    [InlineData(1, 0, 1, Readiness.Short)]
    [InlineData(2, 1, 0, Readiness.Locked)]  // locked whatever the stock holds
    public void For_RatesReadinessFromFreshStock(int rice, int pork, int level, Readiness expected)
    {
        // Spoiled rice never counts, however much of it there is.
        var stock = new List<Stack> { Food(1, Rice, 9, spoiled: true) };
        if (rice > 0) stock.Add(Food(2, Rice, rice));
        if (pork > 0) stock.Add(Food(3, Pork, pork));
        var kitchen = KitchenOf(new[] { Exact(1, Rice, Rice, Pork) with { ShowLevel = 0 } }, stock, level) with { Cooked = new[] { 1 } };

        var dish = Assert.Single(Finder.For(kitchen));

        Assert.Equal(expected, dish.State);
        Assert.Equal(new[] { (Rice, 2, rice), (Pork, 1, pork) }, dish.Needs.Select(need => (need.Id, need.Want, need.Have)));
    }

    [Theory]
    [InlineData(false, new[] { 1, 2, 4 }, new int[0])]
    [InlineData(true, new[] { 1, 2, 3, 4 }, new[] { 3 })]
    public void ForStove_ListsKnownDishesAndMarksUnlearnedOnes(bool isShowingUnlearned, int[] listed, int[] unlearned)
    {
        var recipes = new[]
        {
            Exact(1, Rice) with { ShowLevel = 0 },             // cooked before
            Exact(2, Pork) with { ShowLevel = 0, Group = 1 },  // in the group of a cooked one
            Exact(3, Rice) with { ShowLevel = 5 },             // shown only from level 5
            Exact(4, Pork),                                    // shown from level 1
            Exact(Recipe.DarkFood, Rice),                      // never a dish of its own
            Exact(6, Rice),                                    // not for this stove
        };
        var stove = Stove() with { Allowed = new[] { 1, 2, 3, 4, Recipe.DarkFood } };
        var kitchen = KitchenOf(recipes, new[] { Food(1, Rice) }, stove: stove) with { Cooked = new[] { 1 } };

        var dishes = Finder.ForStove(kitchen, stove, isShowingUnlearned);

        Assert.Equal(listed, dishes.Select(dish => dish.Recipe.Id));
        Assert.Equal(unlearned, dishes.Where(dish => dish.IsUnlearned).Select(dish => dish.Recipe.Id));
    }

    [Fact]
    public void For_FoldsTagRecipesOfOneTagSetUnderThePlainTier()
    {
        var recipes = new[] { Tagged(5, 3, Grain, Meat), Tagged(6, 2, Meat, Grain), Tagged(4, 1, Grain), Exact(7, Rice) };
        var kitchen = KitchenOf(recipes, new[] { Food(1, Rice), Food(2, Pork) });

        var dishes = Finder.For(kitchen);

        // All ready, so they come by name.
        Assert.Equal(new[] { (4, false), (6, true), (7, false) }, dishes.Select(dish => (dish.Recipe.Id, dish.Varies)));
    }
}
