/*
 * Stand-in for the game's furniture and its cooking (GameCore.HotUpdate.Battle.Logic): fuel slots,
 * the recipes a pot's contents make, starting a pot, and the dishes it leaves when its time is up.
 * A recipe is made when the pot holds its food: its exact items, or items of its food types.
 */
using System.Text.Json;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic
{
    /// <summary>A piece of furniture on a map, with a bag of its own.</summary>
    public sealed class Furniture(int agentConfigId, long mapId) : Agent(agentConfigId)
    {
        public long MapId { get; } = mapId;

        /// <summary>The game's clock in hours, as the storage compressor reads it.</summary>
        public static float GetCompressorNowHours() => (float)BattleLogicWorld.Instance._GameTimeManager.Hours;

        /// <summary>Moves one unit of a fuel stack from its bag into a slot of this stove, up to the slot count.</summary>
        public void OnCookingFuelAdd(long instanceId)
        {
            var items = BattleLogicWorld.Instance._ItemManager;
            if (GetAgentComponent<CookingComponent>() is not { } cooking || cooking.Slots.Count >= cooking.MaxFuelSlots
                || items.GetItemData(instanceId) is not { } fuel || !Row(fuel.ItemConfigId).Burnable)
            {
                return;
            }

            var configId = fuel.ItemConfigId;
            if (items.TakeOne(instanceId))
            {
                cooking.Slots.Add(new FuelSlot { ConfigId = configId, Count = 1 });
            }
        }

        /// <summary>The ids, in the order asked, whose food the bag holds once the ones before them took theirs.</summary>
        public Il2CppSystem.Collections.Generic.List<int> ValidateClientRecipeIds(
            Il2CppSystem.Collections.Generic.List<int> recipeIds, Il2CppSystem.Collections.Generic.List<ItemData> bag, Config_FurnitureCook cook)
        {
            var valid = new Il2CppSystem.Collections.Generic.List<int>();
            foreach (var id in Recipes.Covered(recipeIds, bag, cook))
            {
                valid.Add(id);
            }

            return valid;
        }

        /// <summary>Starts the pot on the recipes it is given, which the caller has validated, for the time asked.</summary>
        public void OnCookingStart(CookingStartData data)
        {
            if (GetAgentComponent<CookingComponent>() is { IsCooking: false } cooking && data.RecipeIds.Count > 0)
            {
                cooking.Start(data.RecipeIds.ToList(), data.CookDuration);
            }
        }

        private static Config_Item Row(int itemId) =>
            ConfigManager.Instance._Config_Item_Dict.TryGetValue(itemId, out var row) ? row : new Config_Item();
    }

    public sealed class CookingStartData
    {
        public Il2CppSystem.Collections.Generic.List<int> RecipeIds { get; set; } = new();

        /// <summary>Seconds of game time.</summary>
        public float CookDuration { get; set; }
    }

    public sealed class FuelSlot
    {
        public int ConfigId { get; set; }

        public int Count { get; set; }
    }

    /// <summary>A stove: its cook config, its fuel slots, and the dishes in progress.</summary>
    public sealed class CookingComponent(int cookFurnitureId) : AgentComponent
    {
        private List<int> _cooking = new();
        private double _endsAt;

        public int CookFurnitureId { get; } = cookFurnitureId;

        public bool IsCooking { get; private set; }

        internal List<FuelSlot> Slots { get; } = new();

        public Config_FurnitureCook? Row =>
            ConfigManager.Instance._Config_FurnitureCook_Dict.TryGetValue(CookFurnitureId, out var row) ? row : null;

        public int MaxFuelSlots => Row?.FuelSlotCount ?? 0;

        public int MaxFoodCount => Row?.MaxFoodCount ?? 0;

        /// <summary>Whether a finished dish waits in the pot.</summary>
        public bool HasPendingProduct
        {
            get
            {
                var world = BattleLogicWorld.Instance;
                return !IsCooking && world._ItemManager.GetItemDataList(Owner.InstanceId).Any(item => world._CodexManager.IsCookingOutput(item.ItemConfigId));
            }
        }

        /// <summary>The recipe ids being cooked, or the last cooked.</summary>
        public IReadOnlyList<int> Recipes => _cooking;

        public Il2CppSystem.Collections.Generic.List<FuelSlot> GetFuelSlots()
        {
            var slots = new Il2CppSystem.Collections.Generic.List<FuelSlot>();
            foreach (var slot in Slots)
            {
                slots.Add(slot);
            }

            return slots;
        }

        /// <summary>Puts fuel in a slot, as the host lays out a stove.</summary>
        public void AddFuelSlot(int configId) => Slots.Add(new FuelSlot { ConfigId = configId, Count = 1 });

        /// <summary>What the pot's food would make: the game's forecast for the cooking screen.</summary>
        public string PredictionJson()
        {
            var bag = BattleLogicWorld.Instance._ItemManager.GetItemDataList(Owner.InstanceId);
            if (bag.Count == 0 || Row is not { } cook)
            {
                return "[]";
            }

            var record = BattleLogicWorld.Instance._AgentManager.GetLeadingRole()?.GetAgentComponent<CookingRecordComponent>();
            var made = Logic.Recipes.Covered(Logic.Recipes.Candidates(cook), bag, cook);
            var forecasts = made.Count == 0
                ? new object[] { new { RecipeId = Logic.Recipes.DarkFood } }
                : made.Select(id => (object)new { RecipeId = id, IsExact = Logic.Recipes.Row(id)!.SpecificItems.Count > 0, IsKnown = record?.IsRecipeUnlocked(id) ?? false }).ToArray();
            return JsonSerializer.Serialize(forecasts);
        }

        /// <summary>The game's own start button: cooks what the forecast names, at the stove's speed.</summary>
        public void StartAsForecast()
        {
            if (Row is not { } cook || Owner is not Furniture stove)
            {
                return;
            }

            var ids = new Il2CppSystem.Collections.Generic.List<int>();
            foreach (var id in Logic.Recipes.Covered(Logic.Recipes.Candidates(cook), BattleLogicWorld.Instance._ItemManager.GetItemDataList(Owner.InstanceId), cook))
            {
                ids.Add(id);
            }

            var first = ids.Count > 0 ? Logic.Recipes.Row(ids[0]) : null;
            stove.OnCookingStart(new CookingStartData { RecipeIds = ids, CookDuration = (first?.CookTime ?? 0) / (cook.SpeedRate > 0 ? cook.SpeedRate : 1) });
        }

        internal void Start(List<int> recipeIds, float seconds)
        {
            _cooking = recipeIds;
            _endsAt = BattleLogicWorld.Instance._GameTimeManager.Seconds + seconds;
            IsCooking = true;
        }

        /// <summary>When the time is up, the pot's food is used up and each recipe's normal dish lies in the pot.</summary>
        internal void Tick()
        {
            var world = BattleLogicWorld.Instance;
            if (!IsCooking || world._GameTimeManager.Seconds < _endsAt)
            {
                return;
            }

            IsCooking = false;
            world._ItemManager.Clear(Owner.InstanceId);
            var record = world._AgentManager.GetLeadingRole()?.GetAgentComponent<CookingRecordComponent>();
            foreach (var id in _cooking)
            {
                if (Logic.Recipes.Row(id) is { } recipe)
                {
                    world._ItemManager.Create(Owner.InstanceId, recipe.NormalItemID, 1);
                    record?.Unlocked.Add(id);
                }
            }
        }
    }

    /// <summary>Which recipes a bag's food makes.</summary>
    internal static class Recipes
    {
        /// <summary>The recipe the game cooks from food that makes nothing.</summary>
        public const int DarkFood = 100;

        public static Config_CookingRecipe? Row(int id) =>
            ConfigManager.Instance._Config_CookingRecipe_Dict.TryGetValue(id, out var row) ? row : null;

        /// <summary>The recipes a stove may make, exact ones first, then by id.</summary>
        public static IEnumerable<int> Candidates(Config_FurnitureCook cook) =>
            ConfigManager.Instance._Config_CookingRecipe_Dict.Values
                .Where(recipe => recipe.ID != DarkFood && (cook.AllowedRecipes is null || cook.AllowedRecipes.Count == 0 || cook.AllowedRecipes.Contains(recipe.ID)))
                .OrderBy(recipe => recipe.SpecificItems.Count > 0 ? 0 : 1)
                .ThenBy(recipe => recipe.ID)
                .Select(recipe => recipe.ID);

        /// <summary>
        /// The recipes, in order, whose food the bag still holds once the ones before them took theirs:
        /// each wanted item id, or food type, takes one unit.
        /// </summary>
        public static List<int> Covered(IEnumerable<int> recipeIds, Il2CppSystem.Collections.Generic.List<ItemData> bag, Config_FurnitureCook cook)
        {
            var items = ConfigManager.Instance._Config_Item_Dict;
            var units = new List<(int ItemId, int Type, int Left)>();
            foreach (var item in bag)
            {
                units.Add((item.ItemConfigId, items.TryGetValue(item.ItemConfigId, out var row) ? row.SubCategory : 0, item.ItemCount));
            }

            var made = new List<int>();
            foreach (var id in recipeIds)
            {
                if (Row(id) is not { } recipe || id == DarkFood)
                {
                    continue;
                }

                var exact = recipe.SpecificItems.Count > 0;
                var left = units.ToList();
                var covered = true;
                foreach (var want in exact ? recipe.SpecificItems : recipe.TagCombo)
                {
                    var index = left.FindIndex(unit => unit.Left > 0 && (exact ? unit.ItemId == want : unit.Type == want));
                    if (index < 0)
                    {
                        covered = false;
                        break;
                    }

                    left[index] = left[index] with { Left = left[index].Left - 1 };
                }

                if (covered)
                {
                    made.Add(id);
                    units = left;
                }
            }

            return made;
        }
    }
}
