/*
 * Warms up the cooking pipeline by building a small in-memory kitchen and running each pure stage
 * on it once. Run first fills items, two recipes, a cookbook, stacks split between Bag and Chest,
 * a fuelled stove with one parsed forecast, and a Kitchen. It then sends that kitchen through the
 * overlay, catalog, print, search, advice, planner, page-command and pantry stages. The overlay is
 * built twice through one OverlayDelta, so the second result depends on the first having been
 * marked sent. Each stage's output ends up as a count in the WarmUpResult.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CookingHub.Core
{
    /// <summary>
    /// Runs the pure stages once against a small sample kitchen, so the first
    /// public call is not the place the JIT lands.
    /// </summary>
    public static class CookWarmUp
    {
        /// <summary>
        /// Grain and Meat match the FoodType ids given to the cookbook. StirFry lists them where
        /// PorkRice lists the item ids Rice and Pork, so both kinds of ingredient list are covered.
        /// </summary>
        private const int Grain = 1, Meat = 2, Rice = 10, Pork = 20, Salt = 30, Firewood = 40;
        private const int Bowl = 900;
        private const int PorkRice = 1, StirFry = 2;

        /// <summary>
        /// Bag and Chest own the mapped stacks, and Workbench owns the pot stack inside the stove.
        /// </summary>
        private const long Bag = 500, Chest = 501, Workbench = 600, StoveId = 700;

        public static WarmUpResult Run()
        {
            var items = new Dictionary<int, Item>
            {
                [Rice] = new(Rice, "Rice", null, Grain, 5, true,
                             new[] { 6, 0, 1, 0, 0 }),
                [Pork] = new(Pork, "Pork", null, Meat, 2, true, null),
                [Salt] = new(Salt, "Salt", null, FoodType.Seasonings, 0, true, null),
                [Firewood] = new(Firewood, "Firewood", null, 0, 0, false, null),
                [Bowl] = new(Bowl, "Bowl", null, 0, 1, false,
                             new[] { 10, 1, 2, 0, 0 }),
            };

            var recipes = new Dictionary<int, Recipe>
            {
                [PorkRice] = new(PorkRice, "Pork Rice", new[] { Rice, Pork },
                    Array.Empty<int>(), 2, new[] { 0, 30, 60, 90 }, 0, 1, 60,
                    new[] { Bowl, Bowl, Bowl, Bowl }, 0),
                [StirFry] = new(StirFry, "Stir Fry", Array.Empty<int>(),
                    new[] { Grain, Meat }, 2, new[] { 0, 30, 60, 90 }, 1, 1, 60,
                    new[] { Bowl, Bowl, Bowl, Bowl }, 0),
            };

            var book = new Cookbook(items, recipes,
                new[] { new FoodType(Grain, "Grain", null),
                        new FoodType(Meat, "Meat", null),
                        new FoodType(FoodType.Seasonings, "Seasoning", null) },
                QualityRules.Shipped);

            var mapped = new[]
            {
                new Stack(1, Rice, 1, Bag, "Bag", 10, false, false), new Stack(2, Rice, 1, Bag, "Bag", 0, true, false),
                new Stack(3, Pork, 1, Chest, "Chest", 30, false, false), new Stack(4, Salt, 2, Bag, "Bag", null, false, false),
                new Stack(7, Rice, 1, Chest, "Chest", 20, false, false), new Stack(8, Pork, 1, Bag, "Bag", 40, false, false),
            };

            var fuel = new Fuel(4, 1, new[] { Firewood },
                new[] { new Stack(5, Firewood, 6, Chest, "Chest", null, false, false) });
            // The one forecast names recipe 1, PorkRice, and stove.Forecasts.Count reports it in
            // the result.
            var forecasts = Forecasts.Parse("[{\"RecipeId\":1,\"IsExact\":true,\"Level\":2}]");
            var stove = new Stove(StoveId, Workbench, Bag, 6, false, false, 0, null,
                                  new[] { new Stack(6, Salt, 1, Workbench, "Pot", null, false, false) },
                                  forecasts, "Stove", 1f, 0, fuel, false);

            var kitchen = new Kitchen(book, 2, new[] { PorkRice }, new[] { PorkRice }, mapped, stove, Kitchen.ShippedMultiPotLevel);

            // Overlay rows and the overlay JSON that carries them on.
            var queue = CookQueue.Empty.Add(StoveId, StirFry);
            var reservation = Reservation.Of(kitchen, queue, true, false);
            var delta = new OverlayDelta();
            var first = delta.Next(CookView.Overlay(kitchen, stove, true,
                new StationExtras(1, 1, queue.For(StoveId), reservation), false));
            delta.Sent(first);
            var second = delta.Next(CookView.Overlay(kitchen, stove, true,
                new StationExtras(1, 2, queue.For(StoveId), reservation), true));

            CatalogView.Write(book);

            OverlayPrint.Of(kitchen, true, true, queue, 1, 1, false);

            Finder.For(kitchen);
            Advice.For(kitchen, stove);
            // Plans PorkRice from what the reservation leaves over. A null plan counts as zero in
            // the result.
            var take = CookRun.Plan(reservation.Left, book.Recipes[PorkRice], true);
            var command = PageCommand.Parse("slmod|cookinghub|fill|1");

            // Only the parsed command's non-null state is kept, not its contents.
            return new WarmUpResult(first.Rows.Count,
                second == null ? 0 : CountKept(second.Json), take == null ? 0 : take.Count,
                Pantry.For(kitchen).Count, stove.Forecasts.Count, command != null);
        }

        /// <summary>
        /// Counts the numeric entries in the root "book" array of the overlay JSON, so [3,"x",5]
        /// gives 2. A missing "book" property or a non-array value throws from System.Text.Json.
        /// </summary>
        private static int CountKept(string json)
        {
            using var document = JsonDocument.Parse(json);
            var count = 0;
            foreach (var element in document.RootElement.GetProperty("book").EnumerateArray())
                if (element.ValueKind == JsonValueKind.Number) count++;
            return count;
        }
    }
}
