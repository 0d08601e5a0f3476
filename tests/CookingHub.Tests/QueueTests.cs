/*
 * The stove queues: pressing to queue or unqueue, what the Reservation sets aside, which queued
 * dishes a pot takes next, and one pass of QueueCook.Run.
 */
using CookingHub.Core;
using Xunit;
using static CookingHub.Tests.Make;

namespace CookingHub.Tests;

public class QueueTests
{
    /// <summary>
    /// A second stove's id, set apart from StoveId.
    /// </summary>
    private const long Other = 1;

    public static TheoryData<string, string> Refusals => new()
    {
        { "unknown", Texts.NoRecipe.En },
        { "full", Texts.QueueFull.En },
        { "refuses", Texts.StoveRefuses.Say(false, "Dish 1") },
        { "short", Texts.NotEnough.Say(false, "Dish 1") },
        { "set aside", Texts.SetAside.Say(false, "Dish 1") },
    };

    [Theory]
    [MemberData(nameof(Refusals))]
    public void Press_RefusesToQueueAndKeepsTheQueue(string why, string message)
    {
        // With "refuses", the stove takes only recipe 2, so queuing recipe 1 is refused.
        var stove = why == "refuses" ? Stove() with { Allowed = new[] { 2 } } : Stove();
        var kitchen = KitchenOf(new[] { Exact(1, Pork), Exact(2, Pork) }, why == "short" ? new[] { Food(1, Rice) } : new[] { Food(1, Pork) },
            stove: stove);
        var queue = why switch
        {
            "full" => Enumerable.Range(0, CookQueue.Limit).Aggregate(CookQueue.Empty, (built, _) => built.Add(StoveId, 2)),
            "set aside" => CookQueue.Empty.Add(Other, 2),  // another stove's dish has the only pork
            _ => CookQueue.Empty,
        };

        // A true flag right after the recipe id queues the dish; the unqueue test passes false
        // there.
        var (after, pressed) = queue.Press(kitchen, StoveId, why == "unknown" ? 9 : 1, true, true, false);

        Assert.Equal(new Pressed(false, message), pressed);
        // Assert.Same requires the very same queue object back, not an equal copy.
        Assert.Same(queue, after);
    }

    [Fact]
    public void Press_QueuesAtTheBack()
    {
        var kitchen = KitchenOf(new[] { Exact(1, Pork), Exact(2, Rice) }, new[] { Food(1, Pork), Food(2, Rice) });

        // Recipe 1 is already queued, so recipe 2 should land after it.
        var (after, pressed) = CookQueue.Empty.Add(StoveId, 1).Press(kitchen, StoveId, 2, true, true, false);

        Assert.Equal(new Pressed(true, Texts.Queued.Say(false, "Dish 2")), pressed);
        Assert.Equal(new[] { 1, 2 }, after.For(StoveId));
    }

    [Theory]
    [InlineData(new[] { 3, 7, 3 }, new[] { 7, 3 })]  // one press takes out the first copy only
    [InlineData(new[] { 3 }, new int[0])]             // and an emptied stove leaves the queue
    public void Press_UnqueuesOneCopyWithoutAnyFood(int[] queued, int[] left)
    {
        // The stock is empty, which shows that unqueuing needs no food.
        var kitchen = KitchenOf(new[] { Exact(3, Pork), Exact(7, Pork) }, Array.Empty<Stack>());
        var queue = queued.Aggregate(CookQueue.Empty, (built, id) => built.Add(StoveId, id));

        // Unqueuing 3 from [3, 7, 3] removes only the first 3.
        var (after, pressed) = queue.Press(kitchen, StoveId, 3, false, true, false);

        Assert.True(pressed.IsDone);
        Assert.Equal(left, after.For(StoveId));
        // Removing a stove's last dish leaves the whole queue empty.
        Assert.Equal(left.Length == 0, after.IsEmpty);
    }

    [Fact]
    public void Reservation_PlansStovesInIdOrderAndSkipsSeatsWithoutAPlan()
    {
        // There is one rice and no pork. Recipe 2 needs both, so it can never be planned.
        var kitchen = KitchenOf(new[] { Exact(1, Rice), Exact(2, Rice, Pork) }, new[] { Food(1, Rice) });
        // Stove 2 queued first, but stove 1 plans first; its pork dish has no plan and leaves the rice.
        var queue = CookQueue.Empty.Add(2, 1).Add(Other, 2).Add(Other, 1);

        var reservation = Reservation.Of(kitchen, queue, true, false);

        // Stove 1's first seat, recipe 2, has no plan. It reserves nothing, so the rice stays free
        // for the next seat.
        Assert.Null(reservation.For(Other, 0));
        // Stove 1's second seat, recipe 1, takes the only rice, instance 1.
        Assert.Equal(1, Assert.Single(reservation.For(Other, 1)!).InstanceId);
        // Stove 2 queued recipe 1 first but is planned after stove 1, so nothing is left for it.
        Assert.Null(reservation.For(2, 0));
        // With the rice set aside, recipe 1 can no longer be covered.
        Assert.False(reservation.Covers(kitchen.Book.Recipes[1]));
    }

    [Theory]
    [InlineData(true, true)]    // a stove counting by unit leaves the rest of the package
    [InlineData(false, false)]  // otherwise the whole package goes into the pot
    public void Reservation_TakesUnitsOrWholePackages(bool isByUnit, bool isSecondPlanned)
    {
        // One stack holds two rice, and two rice dishes are queued on the same stove.
        var kitchen = KitchenOf(new[] { Exact(1, Rice) }, new[] { Food(1, Rice, 2) });
        var queue = CookQueue.Empty.Add(StoveId, 1).Add(StoveId, 1);

        var reservation = Reservation.Of(kitchen, queue, true, isByUnit);

        // By unit, the first dish takes one rice and the second takes the other. Otherwise the
        // first takes the whole package and the second has no plan.
        Assert.Equal(isSecondPlanned, reservation.For(StoveId, 1) is not null);
    }

    [Theory]
    [InlineData(3, new[] { 5, 5 })]  // a multi pot skips the dish that no longer fits and takes the next
    [InlineData(1, new[] { 5 })]     // a dome cooks one dish
    public void NextDishes_FillsAMultiPotInQueueOrder(int level, int[] expected)
    {
        var stove = Stove() with { SlotsByUnit = true };
        // Four rice and three pork; recipe 5 needs two rice and recipe 6 needs three pork.
        var kitchen = KitchenOf(new[] { Exact(5, Rice, Rice), Exact(6, Pork, Pork, Pork) }, new[] { Food(1, Rice, 4), Food(2, Pork, 3) },
            level, stove);
        // The queue order 5, 6, 5 is the order in which the pot considers the dishes.
        var queue = CookQueue.Empty.Add(StoveId, 5).Add(StoveId, 6).Add(StoveId, 5);

        var dishes = QueueCook.NextDishes(kitchen, stove, queue, true);

        // The level 3 pot takes 5, skips 6 because it no longer fits, and takes the second 5. The
        // level 1 pot stops after the first dish.
        Assert.Equal(expected, dishes.Select(dish => dish.Recipe.Id));
    }

    [Fact]
    public void StartIds_PutsTheDishBeforeItsTagFamilyByTier()
    {
        var book = KitchenOf(new[] { Tagged(1, 3, Grain, Meat), Tagged(2, 2, Meat, Grain), Tagged(3, 1, Grain, Meat), Tagged(4, 1, Grain),
            Exact(5, Rice) }, Array.Empty<Stack>()).Book;

        // Dishes 2 and 5 lead as 5 then 2. Recipes 3 then 1, which share dish 2's Grain and Meat
        // tags, follow, ordered by their second Tagged argument; 4, tagged Grain alone, is left
        // out.
        Assert.Equal(new[] { 5, 2, 3, 1 }, QueueCook.StartIds(book, new[] { book.Recipes[2], book.Recipes[5] }));
    }

    [Theory]
    [InlineData(false, false, true, QueueStep.Waiting)]
    [InlineData(true, true, true, QueueStep.Loaded)]
    [InlineData(true, false, false, QueueStep.NotStarted)]
    [InlineData(true, false, true, QueueStep.Started)]
    public void Run_LoadsAndStartsAStoveWithHeat(bool hasHeat, bool isOpen, bool isStarting, QueueStep expected)
    {
        var stove = Stove(id: Other);
        // IsStarting decides whether the game accepts a start, so Started and NotStarted can both
        // be reached.
        var game = new FakeCookGame(KitchenOf(new[] { Exact(1, Rice) }, new[] { Food(1, Rice) }, stove: stove)) { IsStarting = isStarting };
        // The queue also holds a dish for StoveId, but that stove is not among the idle ones
        // passed to Run.
        var queue = CookQueue.Empty.Add(Other, 1).Add(StoveId, 1);

        // Each IdleStove carries whether its screen is open and whether it has heat.
        var turns = QueueCook.Run(game, new[] { new IdleStove(stove, isOpen, hasHeat) }, queue, true, false);

        var turn = Assert.Single(turns);
        // Only the Other stove gets a turn. Without heat it waits; with its screen open it is only
        // loaded; otherwise it tries to start.
        Assert.Equal((Other, expected), (turn.StoveId, turn.Step));
        Assert.Equal(hasHeat ? new[] { 1 } : Array.Empty<int>(), turn.RecipeIds);
        Assert.Equal(hasHeat ? 1 : 0, game.Moves.Count);
        // A start is asked for only when the stove has heat and its screen is closed.
        Assert.Equal(hasHeat && !isOpen ? 1 : 0, game.Starts.Count);
    }
}
