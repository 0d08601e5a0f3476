/*
 * DishStore: the order shelves are tried in, putting dishes away, and the wait before a dish that
 * stayed is tried again.
 */
using CookingHub.Core;
using Xunit;

namespace CookingHub.Tests;

public class DishStoreTests
{
    private static readonly ReadyDish Soup = new(1, 900, "Soup", 700);

    /// <summary>
    /// Unrelated, with no put rank and a false last flag, is the one shelf that neither expected
    /// order below ever includes.
    /// </summary>
    private static readonly DishStorage[] Shelves =
    {
        new(10, "A", new PutRank(3, 2), false),
        new(11, "Same", null, true),
        new(12, "Unrelated", null, false),
        new(13, "B", new PutRank(1, 2), false),
        new(14, "Broad", new PutRank(0, 1), true),
    };

    [Fact]
    public void Targets_PutsTaggedShelvesFirstBySpecificityThenLevel()
    {
        // B's first rank value 1 is below A's 3, so B leads A; Broad, with a rank, follows them,
        // and Same, with none, comes last.
        Assert.Equal(new[] { "B", "A", "Broad", "Same" }, DishStore.Targets(Shelves).Select(shelf => shelf.Name));
    }

    [Theory]
    [InlineData("A", new[] { "B", "A" })]
    [InlineData(null, new[] { "B", "A", "Broad", "Same" })]
    public void PutAway_StopsAtTheFirstShelfThatTakesTheDish(string? taker, string[] tried)
    {
        var game = new FakeDishGame(new[] { Soup }, Shelves, taker is null ? Array.Empty<string>() : new[] { taker });

        var stored = Assert.Single(DishStore.PutAway(game));

        Assert.Equal(tried, game.Tried);
        // When no shelf takes the dish, it stays, and its refused list is every shelf tried, in
        // the order tried.
        if (taker is null) Assert.Equal(tried, Assert.IsType<Stored.Stays>(stored).Refused);
        else Assert.Equal(taker, Assert.IsType<Stored.Into>(stored).Storage.Name);
    }

    [Theory]
    [InlineData(39.9, false)]
    [InlineData(40, true)]
    public void PutAway_TriesADishThatStayedAgainAfterTheWait(double now, bool isTried)
    {
        // No shelf takes Soup at time 10, so it stays and the retry record keeps it.
        var full = new FakeDishGame(new[] { Soup }, Shelves);
        var retry = new DishRetry();
        DishStore.PutAway(full, retry, 10);
        var taking = new FakeDishGame(new[] { Soup }, Shelves, "B");

        // Soup stayed at 10: at 39.9 it is still skipped, while at 40 it is tried again and B
        // takes it.
        var stored = DishStore.PutAway(taking, retry, now);

        Assert.Equal(isTried ? 1 : 0, stored.Count);
        Assert.Equal(isTried, taking.Tried.Count > 0);
    }
}
