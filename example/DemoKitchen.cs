/*
 * The small kitchen the example plays in, laid into the game stand-in the way the game's own save
 * would: the config tables (foods, dishes, food types, recipes, stoves, cooking levels, global
 * settings, texts in two languages, web icon names), the role with its cooking record, the
 * furniture on the home map, and the food in the bags.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;

namespace CookingHub.Example;

/// <summary>The kitchen: the ids a player, or a test, needs to find its parts.</summary>
public sealed record DemoKitchen(long RoleId, long WoodStoveId, long PowerStoveId, long ChestId, long CabinetId, long SeedBoxId)
{
    /// <summary>
    /// Item config ids for foods, fuel and the failed dish, public so a player or a test can name
    /// them. Dish item ids are made in Recipe as 100 plus the recipe id, so DarkDish at 199 lies
    /// outside 101 to 106.
    /// </summary>
    public const int Rice = 11, Pork = 12, Tomato = 13, Egg = 14, Cabbage = 15, Salt = 16, Firewood = 30, DarkDish = 199;
    /// <summary>
    /// Recipe ids. Each one also sets its dish item id, so TomatoEgg 1 gives item 101. DarkFood 100
    /// is written by hand below and has no dish of its own.
    /// </summary>
    public const int TomatoEgg = 1, VegetableStew = 2, RiceBowl = 3, FineRiceBowl = 4, BraisedPork = 5, CabbageSalad = 6, DarkFood = 100;
    /// <summary>
    /// These values go into Config_Item.Category. The dish cabinet is tagged with DishCategory.
    /// </summary>
    private const int FoodCategory = 1, DishCategory = 2, FuelCategory = 3;
    /// <summary>
    /// Food type ids serve as a food's SubCategory and as the tags in a recipe's TagCombo.
    /// Seasoning is 8, the same number FoodType.Seasonings holds.
    /// </summary>
    private const int Grain = 1, Protein = 2, Vegetable = 3, Seasoning = 8;
    /// <summary>
    /// Config_FurnitureCook ids, each handed to one stove's CookingComponent.
    /// </summary>
    private const int WoodCook = 501, PowerCook = 502;

    /// <summary>Lays the kitchen into the running world.</summary>
    public static DemoKitchen Fill()
    {
        // Every table below is written by id through a dictionary indexer, so filling again
        // replaces entries rather than adding more.
        var config = ConfigManager.Instance;
        // Food sets satiety as ValueDisplay1 and half of it as ValueDisplay2. Rice with satiety 2
        // shows 2 and 1.
        Food(config, Rice, "Rice", "米饭", Grain, 30, 2);
        Food(config, Pork, "Pork", "猪肉", Protein, 3, 3);
        Food(config, Tomato, "Tomato", "番茄", Vegetable, 5, 1);
        Food(config, Egg, "Egg", "鸡蛋", Protein, 7, 2);
        Food(config, Cabbage, "Cabbage", "白菜", Vegetable, 10, 1);
        Food(config, Salt, "Salt", "盐", Seasoning, 0, 0);
        // Firewood is not a food: it has FuelCategory, type 0, no CanCook, and is marked Burnable.
        Item(config, Firewood, "Firewood", "木柴", FuelCategory, 0, 0, burnable: true);
        // DarkDish goes through Item, not Recipe, so it gets no recipe. Every recipe's FailItemID
        // points at it.
        Item(config, DarkDish, "Dark food", "黑暗料理", DishCategory, 0, 1);
        FoodType(config, Grain, "Grain", "谷物");
        FoodType(config, Protein, "Protein", "蛋白质");
        FoodType(config, Vegetable, "Vegetable", "蔬菜");
        FoodType(config, Seasoning, "Seasoning", "调味料");

        // exact fills SpecificItems with item ids and tags fills TagCombo with food type ids. A
        // repeated id, as in VegetableStew or BraisedPork, is kept as given.
        Recipe(config, TomatoEgg, "Tomato and Egg", "番茄炒蛋", 4, tier: 2, exact: [Tomato, Egg]);
        Recipe(config, VegetableStew, "Vegetable Stew", "炖蔬菜", 5, tier: 2, tags: [Vegetable, Vegetable]);
        Recipe(config, RiceBowl, "Rice Bowl", "盖饭", 5, tier: 2, tags: [Grain, Protein]);
        // This shares Grain plus Protein with RiceBowl but has tier 3 and 6 seconds, so its dish
        // has satiety 12 against 8.
        Recipe(config, FineRiceBowl, "Fine Rice Bowl", "精致盖饭", 6, tier: 3, tags: [Grain, Protein]);
        // craftLevel 5 is above the CookingLevel 2 the role is given below.
        Recipe(config, BraisedPork, "Braised Pork", "红烧肉", 8, tier: 3, exact: [Pork, Pork, Salt], craftLevel: 5);
        // showLevel 0, where every other recipe keeps the default of 1.
        Recipe(config, CabbageSalad, "Cabbage Salad", "凉拌白菜", 3, tier: 2, exact: [Cabbage, Salt], showLevel: 0);
        // This recipe has no tier, items or tags, and both its fail and normal outcome are
        // DarkDish. Its text is added on the next line because only Recipe adds texts otherwise.
        config._Config_CookingRecipe_Dict[DarkFood] = new Config_CookingRecipe { ID = DarkFood, RecipeName = "recipe_100", CookTime = 3, FailItemID = DarkDish, NormalItemID = DarkDish };
        Text(config, "recipe_100", "Dark Food", "黑暗料理");

        // The wood stove has four fuel slots and starts with Firewood as InitialFuel. The electric
        // stove has no fuel but a QualityBonus of 5 and a SpeedRate of 1.5.
        config._Config_FurnitureCook_Dict[WoodCook] = new Config_FurnitureCook { ID = WoodCook, CookType = 1, MaxFoodCount = 4, FuelSlotCount = 4, InitialFuel = Ints(Firewood) };
        config._Config_FurnitureCook_Dict[PowerCook] = new Config_FurnitureCook { ID = PowerCook, CookType = 2, MaxFoodCount = 4, QualityBonus = 5, SpeedRate = 1.5f };
        // Levels 1 to 5 have quality floors rising by 15 from 10, so level 5 has 70.
        foreach (var (level, floor) in new[] { (1, 10), (2, 25), (3, 40), (4, 55), (5, 70) })
        {
            config._Config_CookingLv_Dict[level] = new Config_CookingLv { Lv = level, QualityFloor = floor };
        }

        config.GlobalSettings["CookingMultiPot_UnlockLevel"] = new Config_GlobalSetting { Params2 = 3 };
        config.GlobalSettings["CookingQuality_FreshBonus"] = new Config_GlobalSetting { Params1 = 10 };
        config.GlobalSettings["CookingQuality_RottenPenalty"] = new Config_GlobalSetting { Params1 = -20 };
        // The only setting here that fills both Params1 and Params2.
        config.GlobalSettings["CookingQuality_SeasoningBonus"] = new Config_GlobalSetting { Params1 = 18, Params2 = 0.5f };
        config.GlobalSettings["CookingQuality_ExactMatchBonus"] = new Config_GlobalSetting { Params1 = 10 };

        var world = BattleLogicWorld.Instance;
        var agents = world._AgentManager;
        var role = agents.Add(new LeadingRole());
        // The role starts at cooking level 2 with TomatoEgg as its one unlocked recipe.
        var record = role.Add(new CookingRecordComponent { CookingLevel = 2 });
        record.Unlocked.Add(TomatoEgg);
        // Points the current map at the home map, where Furniture places every piece.
        ExploreSearchStateManager.CurrentMapId = agents.HomeMapId;

        var woodStove = Furniture(config, agents, 601, "Wood stove", "柴火灶");
        woodStove.Add(new CookingComponent(WoodCook)).AddFuelSlot(Firewood);
        var powerStove = Furniture(config, agents, 602, "Electric stove", "电灶");
        powerStove.Add(new CookingComponent(PowerCook));
        var chest = Furniture(config, agents, 603, "Chest", "箱子");
        var cabinet = Furniture(config, agents, 604, "Dish cabinet", "菜柜");
        cabinet.Add(new FurnitureTagComponent()).Categories.Add(DishCategory);
        var seedBox = Furniture(config, agents, 605, "Seed box", "种子箱");
        // The seed box's instance id is added to ItemManager.Excluded.
        ItemManager.Excluded.Add(seedBox.InstanceId);

        // The record keeps instance ids only, so Stock and tests reach each part through the
        // world's managers.
        var kitchen = new DemoKitchen(role.InstanceId, woodStove.InstanceId, powerStove.InstanceId, chest.InstanceId, cabinet.InstanceId, seedBox.InstanceId);
        kitchen.Stock();
        return kitchen;
    }

    /// <summary>Empties every bag and lays the food the kitchen starts with.</summary>
    public void Stock()
    {
        var items = BattleLogicWorld.Instance._ItemManager;
        foreach (var owner in new[] { RoleId, WoodStoveId, PowerStoveId, ChestId, CabinetId, SeedBoxId })
        {
            // Each owner is cleared first, so a second Stock lays the same food again instead of
            // doubling it.
            items.Clear(owner);
        }

        // The bag: a seasoning, an egg short of a day, firewood; the chest: the rest, fresh, the
        // tomatoes in one stack.
        items.Create(RoleId, Rice, 1);
        items.Create(RoleId, Pork, 1);
        items.Create(RoleId, Egg, 1, hoursLeft: 10);
        items.Create(RoleId, Salt, 1);
        items.Create(RoleId, Firewood, 3);
        // The tomatoes form one stack of 2. The loop below makes one stack per entry, so Cabbage
        // ends up as two stacks of 1.
        items.Create(ChestId, Tomato, 2);
        foreach (var food in new[] { Egg, Cabbage, Cabbage, Rice, Pork, Salt })
        {
            items.Create(ChestId, food, 1);
        }

        items.Create(SeedBoxId, Rice, 2);
        // A spoiled tomato went into the wood stove's pot with an egg.
        items.Create(WoodStoveId, Tomato, 1, hoursLeft: -6);
        items.Create(WoodStoveId, Egg, 1);
    }

    /// <summary>
    /// Every food is cookable and in FoodCategory, and its food type becomes SubCategory.
    /// </summary>
    private static void Food(ConfigManager config, int id, string en, string zh, int type, int life, int satiety) =>
        Item(config, id, en, zh, FoodCategory, type, life, satiety, canCook: true);

    private static void Item(ConfigManager config, int id, string en, string zh, int category, int type, int life, int satiety = 0, bool canCook = false, bool burnable = false)
    {
        // The English name also sets ItemName_Local and WebIcon, lowercased with spaces turned to
        // underscores, so "Dark food" gives "dark_food".
        config._Config_Item_Dict[id] = new Config_Item
        {
            ID = id, Category = category, SubCategory = type, CanCook = canCook, Life = life, ItemName = $"item_{id}",
            ItemName_Local = en, WebIcon = en.ToLowerInvariant().Replace(' ', '_'), Burnable = burnable,
            ValueDisplay1 = satiety, ValueDisplay2 = satiety / 2f,
        };
        Text(config, $"item_{id}", en, zh);
    }

    private static void FoodType(ConfigManager config, int id, string en, string zh)
    {
        config._Config_FoodType_Dict[id] = new Config_FoodType { ID = id, Name = $"type_{id}", Name_Local = en };
        Text(config, $"type_{id}", en, zh);
    }

    /// <summary>A recipe and its dish, which fills more the higher its tier.</summary>
    private static void Recipe(ConfigManager config, int id, string en, string zh, int seconds, int tier, int[]? exact = null, int[]? tags = null, int craftLevel = 1, int showLevel = 1)
    {
        // BraisedPork 5 gives dish item 105, with life 2 and satiety 4 times 3, which is 12.
        var dish = 100 + id;
        Item(config, dish, en, zh, DishCategory, 0, 2, satiety: 4 * tier);
        // Normal, good and perfect outcomes all give the same dish, and only failure gives
        // DarkDish. A null exact or tags list becomes an empty list.
        config._Config_CookingRecipe_Dict[id] = new Config_CookingRecipe
        {
            ID = id, RecipeName = $"recipe_{id}", RecipeName_Local = en, CookTime = seconds, Tier = tier,
            SpecificItems = Ints(exact ?? []), TagCombo = Ints(tags ?? []), QualityMap = Ints(0, 30, 60, 90),
            craft_level = craftLevel, show_level = showLevel,
            FailItemID = DarkDish, NormalItemID = dish, GoodItemID = dish, PerfectItemID = dish,
        };
        Text(config, $"recipe_{id}", en, zh);
    }

    private static Furniture Furniture(ConfigManager config, AgentManager agents, int configId, string en, string zh)
    {
        config._Config_Furniture_Dict[configId] = new Config_Furniture { ID = configId, Name = $"furniture_{configId}" };
        Text(config, $"furniture_{configId}", en, zh);
        // The agent is returned so the caller can add components to it.
        return agents.Add(new Furniture(configId, agents.HomeMapId));
    }

    /// <summary>
    /// Each key holds an English and Chinese pair, and a later write replaces it.
    /// </summary>
    private static void Text(ConfigManager config, string key, string en, string zh) => config.Texts[key] = (en, zh);

    /// <summary>
    /// The config fields take Il2Cpp lists, so the ids are copied one by one into a new list.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<int> Ints(params int[] ids)
    {
        var list = new Il2CppSystem.Collections.Generic.List<int>();
        foreach (var id in ids)
        {
            list.Add(id);
        }

        return list;
    }
}
