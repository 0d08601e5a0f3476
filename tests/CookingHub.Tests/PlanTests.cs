/*
 * CookRun.Plan: which stacks a dish takes, and CookRun's fill, repeat and pot rules around it.
 */
using CookingHub.Core;
using Xunit;
using static CookingHub.Tests.Make;

namespace CookingHub.Tests;

public class PlanTests
{
    [Theory]
    [InlineData(true, 1)]   // the stack spoiling soonest
    [InlineData(false, 3)]  // a stack with no timer counts as never spoiling
    public void Plan_OrdersStacksBySpoilTime(bool isSpoilingFirst, long expected)
    {
        // Stack 4 spoils soonest but is spoiled, so it is never taken. Spoiling-first picks stack
        // 1 at 5 hours; otherwise stack 3, which has no timer, is taken.
        var kitchen = KitchenOf(new[] { Exact(1, Rice) },
            new[] { Food(1, Rice, hours: 5), Food(2, Rice, hours: 50), Food(3, Rice), Food(4, Rice, hours: 1, spoiled: true) });

        var takes = CookRun.Plan(kitchen, kitchen.Book.Recipes[1], isSpoilingFirst);

        Assert.Equal(expected, Assert.Single(takes!).InstanceId);
    }

    [Fact]
    public void Plan_CoversAWantFromSeveralStacks()
    {
        var kitchen = KitchenOf(new[] { Exact(1, Rice, Rice, Rice, Rice, Rice) },
            new[] { Food(1, Rice, 3, hours: 2), Food(2, Rice, 4, hours: 3), Food(3, Rice, 9, hours: 4) });

        // Plan returns null when the dish cannot be covered, hence the bang.
        var takes = CookRun.Plan(kitchen, kitchen.Book.Recipes[1], true)!;

        // Each tuple is (instance, stack count, units taken). Five rice take all 3 units of stack
        // 1, which spoils soonest, and 2 of stack 2's 4; stack 3 is untouched.
        Assert.Equal(new[] { (1L, 3, 3), (2L, 4, 2) }, takes.Select(take => (take.InstanceId, take.Count, take.Units)));
    }

    [Theory]
    [InlineData(true, Rice)]    // an exact dish takes its own item even when another grain spoils sooner
    [InlineData(false, Wheat)]  // a tag takes any cookable item of the type, but never an uncookable one
    public void Plan_MatchesExactItemsOrTagTypes(bool isExact, int expected)
    {
        // Husk spoils soonest of the three but is never taken by the tag, while wheat, at two
        // hours, is taken ahead of rice.
        var recipe = isExact ? Exact(1, Rice) : Tagged(1, 2, Grain);
        var kitchen = KitchenOf(new[] { recipe },
            new[] { Food(1, Husk, hours: 1), Food(2, Wheat, hours: 2), Food(3, Rice, hours: 3) });

        var takes = CookRun.Plan(kitchen, recipe, true);

        Assert.Equal(expected, Assert.Single(takes!).ItemId);
    }

    [Fact]
    public void Plan_IsNullWhenOneWantCannotBeCovered()
    {
        // Only one pork stack is fresh, so the second pork cannot be covered and the whole plan is
        // null, even though the rice is plentiful.
        var kitchen = KitchenOf(new[] { Exact(1, Rice, Pork, Pork) }, new[] { Food(1, Rice, 5), Food(2, Pork, 1), Food(3, Pork, 4, spoiled: true) });

        Assert.Null(CookRun.Plan(kitchen, kitchen.Book.Recipes[1], true));
    }

    [Fact]
    public void Fill_MovesThePlannedTakesIntoTheWorkbench()
    {
        // The bag rice has one hour left, so it goes first. The second rice comes as one unit off
        // the chest's stack of five.
        var game = new FakeCookGame(KitchenOf(new[] { Exact(1, Rice, Rice, Pork) },
            new[] { Food(1, Rice, 1, hours: 1), Food(2, Rice, 5, hours: 9, owner: Chest), Food(3, Pork, 2) }));

        var pressed = CookRun.Fill(game, 1, true, false);

        Assert.Equal(new Pressed(true, Texts.Filled.Say(false, "Dish 1")), pressed);
        // Each move is (instance, from, to, units). They follow the plan's order, taking one unit
        // from each stack.
        Assert.Equal(new[] { (1L, Bag, Workbench, 1), (2L, Chest, Workbench, 1), (3L, Bag, Workbench, 1) }, game.Moves);
    }

    /// <summary>
    /// Each reason is paired with the message Fill gives for it.
    /// </summary>
    public static TheoryData<string, string> Refusals => new()
    {
        { "unknown", Texts.NoRecipe.En },
        { "refuses", Texts.StoveRefuses.Say(false, "Dish 1") },
        { "short", Texts.NotEnough.Say(false, "Dish 1") },
        { "set aside", Texts.SetAside.Say(false, "Dish 1") },
        { "too big", Texts.TooBig.Say(false, "Dish 1", 3, 2) },
        { "cooking", Texts.Cooking.En },
    };

    [Theory]
    [MemberData(nameof(Refusals))]
    public void Fill_RefusesWithoutMovingAnything(string why, string message)
    {
        // Each case changes one thing: "refuses" lets the stove cook only recipe 2, "too big"
        // allows 2 foods against the dish's 3, and "cooking" makes the stove busy.
        var stove = why switch
        {
            "refuses" => Stove() with { Allowed = new[] { 2 } },
            "too big" => Stove(maxFood: 2),
            "cooking" => Stove(isCooking: true),
            _ => Stove(),
        };
        // The short stock lacks pork, which recipe 1 needs.
        var stock = why == "short" ? new[] { Food(1, Rice), Food(2, Wheat) } : new[] { Food(1, Rice), Food(2, Wheat), Food(3, Pork) };
        var game = new FakeCookGame(KitchenOf(new[] { Exact(1, Rice, Wheat, Pork), Exact(2, Pork) }, stock, stove: stove));
        // Another stove's queued dish has the only pork set aside.
        var queue = why == "set aside" ? CookQueue.Empty.Add(1, 2) : CookQueue.Empty;

        // Recipe 9 is not in the book, which covers the "unknown" case.
        var pressed = CookRun.Fill(game, why == "unknown" ? 9 : 1, true, false, queue);

        Assert.Equal(new Pressed(false, message), pressed);
        // No refusal moves anything, so a rejected fill leaves the stock as it was.
        Assert.Empty(game.Moves);
    }

    [Theory]
    [InlineData(3, true)]   // a multi pot with room keeps its dish and takes another
    [InlineData(1, false)]  // a dome is emptied first, its food back where it came from
    public void Fill_KeepsOrEmptiesThePot(int level, bool isKept)
    {
        // The pot already holds a pork and forecasts recipe 2, and the new dish is recipe 1.
        var inPot = Food(9, Pork, owner: Workbench);
        var stove = Stove(pot: new[] { inPot }, forecasts: new[] { new Forecast(2, true, true) });
        var game = new FakeCookGame(KitchenOf(new[] { Exact(1, Rice) }, new[] { Food(1, Rice) }, level, stove));
        // Origins records that instance 9 came from the chest, so emptying the pot sends it back
        // there rather than to the bag.
        game.Origins[9] = Chest;

        var pressed = CookRun.Fill(game, 1, true, false);

        Assert.Equal((isKept ? Texts.AddedDish : Texts.Filled).Say(false, "Dish 1"), pressed.Message);
        var expected = new List<(long, long, long, int)> { (1L, Bag, Workbench, 1) };
        // When the pot is emptied, the move back to the chest comes before the rice goes in.
        if (!isKept) expected.Insert(0, (9L, Workbench, Chest, 1));
        Assert.Equal(expected, game.Moves);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Repeat_FillsWhatThisStoveLastCooked(bool hasCooked)
    {
        // The watched stove forecasts recipe 1. Only if it is then seen cooking does recipe 1
        // become its last dish.
        var idle = Stove(forecasts: new[] { new Forecast(1, true, true) });
        var last = LastCooked.None.See(idle);
        if (hasCooked) last = last.See(idle with { IsCooking = true });
        // The game's stove is a fresh idle Stove(), so Repeat takes the dish from the LastCooked
        // record, not from the stove's forecast.
        var game = new FakeCookGame(KitchenOf(new[] { Exact(1, Rice) }, new[] { Food(1, Rice) }, stove: Stove()));

        var pressed = CookRun.Repeat(game, last, true, false);

        Assert.Equal(hasCooked ? Texts.Filled.Say(false, "Dish 1") : Texts.NoLast.En, pressed.Message);
        // One rice move when a last dish exists; nothing moves when there is none.
        Assert.Equal(hasCooked ? 1 : 0, game.Moves.Count);
    }
}
