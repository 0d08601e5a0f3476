/*
 * Small builders the tests share: a catalogue of a few foods, recipes, stacks, stoves and kitchens,
 * and fakes of the game that move stacks for real between the stock and the pot.
 */
using CookingHub.Core;

namespace CookingHub.Tests;

/// <summary>A few foods of two types and three seasonings, and builders around them.</summary>
internal static class Make
{
    public const int Grain = 1, Meat = 2;
    public const int Rice = 10, Wheat = 11, Husk = 12, Pork = 20, Salt = 30, Pepper = 31, Sugar = 32;
    public const long Bag = 500, Chest = 501, Workbench = 600, StoveId = 700;

    private static readonly Dictionary<int, Item> Items = new[]
    {
        new Item(Rice, "Rice", null, Grain, 5, true, null),
        new Item(Wheat, "Wheat", null, Grain, 5, true, null),
        new Item(Husk, "Husk", null, Grain, 5, false, null),
        new Item(Pork, "Pork", null, Meat, 2, true, null),
        new Item(Salt, "Salt", null, FoodType.Seasonings, 0, true, null),
        new Item(Pepper, "Pepper", null, FoodType.Seasonings, 0, true, null),
        new Item(Sugar, "Sugar", null, FoodType.Seasonings, 0, true, null),
    }.ToDictionary(item => item.Id);

    /// <summary>A recipe of exact items, cookable from level 1, graded on the map 0, 30, 60, 90.</summary>
    public static Recipe Exact(int id, params int[] items) =>
        new(id, $"Dish {id}", items, Array.Empty<int>(), 2, new[] { 0, 30, 60, 90 }, 1, 1, 60, new[] { 0, 0, 0, 0 });

    /// <summary>A recipe of food types, like <see cref="Exact"/> otherwise.</summary>
    public static Recipe Tagged(int id, int tier, params int[] tags) =>
        Exact(id) with { Specific = Array.Empty<int>(), Tags = tags, Tier = tier };

    public static Stack Food(long id, int item, int count = 1, double? hours = null, bool spoiled = false, long owner = Bag) =>
        new(id, item, count, owner, owner == Bag ? "Bag" : "Chest", hours, spoiled);

    public static Stove Stove(int maxFood = 4, IReadOnlyList<Stack>? pot = null, IReadOnlyList<Forecast>? forecasts = null,
        bool isCooking = false, long id = StoveId) =>
        new(id, Workbench, Bag, maxFood, false, isCooking, 0, null, pot ?? Array.Empty<Stack>(),
            forecasts ?? Array.Empty<Forecast>(), $"Stove {id}");

    /// <summary>A kitchen at level 1 with nothing cooked yet, around a four-slot stove unless one is given.</summary>
    public static Core.Kitchen KitchenOf(IEnumerable<Recipe> recipes, IEnumerable<Stack> stock, int level = 1, Stove? stove = null) =>
        new(new Cookbook(Items, recipes.ToDictionary(recipe => recipe.Id), Array.Empty<FoodType>(), QualityRules.Shipped),
            level, Array.Empty<int>(), Array.Empty<int>(), stock.ToList(), stove ?? Stove());
}

/// <summary>
/// The game as the cooking rules see it: a kitchen whose stock and pot change as stacks are moved,
/// every move recorded.
/// </summary>
internal sealed class FakeCookGame(Core.Kitchen kitchen) : ICookGame
{
    public Core.Kitchen Kitchen { get; private set; } = kitchen;
    public List<(long Instance, long From, long To, int Units)> Moves { get; } = new();
    public List<IReadOnlyList<int>> Starts { get; } = new();
    public Dictionary<long, long> Origins { get; } = new();
    public bool IsStarting { get; set; } = true;

    public bool IsLoaded() => true;

    public CookRead Read() => new CookRead.Ready(Kitchen);

    /// <summary>Moves a whole stack out of the pot into the stock of another owner.</summary>
    public bool MoveStack(long instanceId, long fromOwnerId, long toOwnerId)
    {
        var stack = Kitchen.Stove.Pot.Single(stack => stack.InstanceId == instanceId);
        Moves.Add((instanceId, fromOwnerId, toOwnerId, stack.Count));
        Kitchen = Kitchen with
        {
            Stove = Kitchen.Stove with { Pot = Kitchen.Stove.Pot.Where(other => other != stack).ToList() },
            Stock = Kitchen.Stock.Append(stack with { OwnerId = toOwnerId }).ToList(),
        };
        return true;
    }

    /// <summary>Moves units of a stock stack into the pot.</summary>
    public int MoveUnits(long instanceId, long fromOwnerId, long toOwnerId, int units)
    {
        var stack = Kitchen.Stock.Single(stack => stack.InstanceId == instanceId);
        Moves.Add((instanceId, fromOwnerId, toOwnerId, units));
        Kitchen = Kitchen with
        {
            Stove = Kitchen.Stove with { Pot = Kitchen.Stove.Pot.Append(stack with { Count = units, OwnerId = toOwnerId }).ToList() },
            Stock = Kitchen.Stock.Select(other => other == stack ? other with { Count = other.Count - units } : other)
                .Where(other => other.Count > 0).ToList(),
        };
        return units;
    }

    public long? OriginOf(long instanceId) => Origins.TryGetValue(instanceId, out var owner) ? owner : null;

    public bool AddFuel(long furnitureId, long instanceId) => false;

    public IReadOnlyList<IdleStove> IdleStoves() => Array.Empty<IdleStove>();

    public bool Start(long furnitureId, IReadOnlyList<int> recipeIds)
    {
        Starts.Add(recipeIds);
        return IsStarting;
    }
}

/// <summary>Waiting dishes and the shelves they could go to; the named shelves accept them.</summary>
internal sealed class FakeDishGame(IReadOnlyList<ReadyDish> waiting, IReadOnlyList<DishStorage> shelves, params string[] accepting) : IDishGame
{
    public List<string> Tried { get; } = new();

    public IReadOnlyList<ReadyDish> WaitingDishes() => waiting;

    public IReadOnlyList<DishStorage> ShelvesFor(ReadyDish dish) => shelves;

    public bool Move(ReadyDish dish, long toOwnerId)
    {
        var shelf = shelves.Single(shelf => shelf.OwnerId == toOwnerId);
        Tried.Add(shelf.Name);
        return accepting.Contains(shelf.Name);
    }
}
