/*
 * Connects the kitchen helper to the running game. Every public method first resolves the live
 * world, config, agent manager and leading role through LoadedGame. When the game is not in a
 * region state, or a call throws, the method answers with not-ready, false, zero or an empty list,
 * and ReportOnce logs each failure kind a single time. A read builds a Kitchen from the catalogue,
 * the unlock sets, the reachable stock and the open stove; the catalogue is null until
 * AdvanceCatalog has built it in two-millisecond slices after Catalog or WarmCatalog started the
 * job. Moves, fuel adds and pot starts go through the game's own item and furniture methods, and
 * each is confirmed by comparing bag or slot counts before and after. Config rows, bag names and
 * unlock sets are cached and dropped when the config pointer or the language changes, or when a
 * five-second window runs out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Codex;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using StackList = Il2CppSystem.Collections.Generic.List<GameCore.HotUpdate.Battle.Logic.ItemData>;
using CookingHub.Core;

namespace CookingHub.Adapters;

/// <summary>The game's kitchen, changed through the game's own doors.</summary>
internal sealed partial class GameCooking : ICookGame, IKitchenWatch, IDishGame
{
    private const int FoodCategory = 1;       // Config_Item.Category of foods
    private const int BurnsFuelType = 1;      // Config_FurnitureCook.CookType of stoves that burn fuel
    private readonly Action<string> _log;
    // Bounds the origin map: it is cleared when full.
    private const int MaxOrigins = 2000;
    /// <summary>
    /// How long the unlock sets and the Places names are reused before they are read again,
    /// measured against Environment.TickCount64.
    /// </summary>
    private const long KeepMilliseconds = 5_000;
    /// <summary>
    /// After a catalogue read throws, Catalog will not restart the same config and language until
    /// this many milliseconds have passed. A failure at tick 100_000 allows a retry from tick
    /// 105_000.
    /// </summary>
    private const long CatalogRetryMilliseconds = 5_000;
    private static Il2CppSystem.Type? _cookingType;  // built once, not once per frame
    private IconIndex? _icons;
    private Task<(IconIndex Icons, string Note)>? _iconScan;   // one disk read, asked once
    private (nint Pointer, bool Chinese) _catalogKey; // the config and language _catalog was read for
    private Cookbook? _catalog;                       // everything on the menu, read once a language
    private ConfigManager? _catalogConfig;            // the config _catalog was read from
    private SlicedJob? _catalogJob;                   // the read in progress; null once answered
    private (nint Pointer, bool Chinese) _catalogJobKey; // the language that job is reading
    private long _catalogRetryAt;                      // when a failed read may be tried again
    private bool _hasCatalogFailed;                    // whether the read in _catalogJobKey failed
    private long _sliceEndsAt;                         // the stamp that ends this visit's slice
    private readonly Func<bool> _isSliceSpent;         // built once, not once per frame
    private nint _uiPointer;
    private ReduxUISystem? _ui;
    private ConfigManager? _tablesConfig;             // the config the handles below were fetched from
    // The game's config tables, fetched once per config.
    private Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item>? _itemTable;
    private Il2CppSystem.Collections.Generic.Dictionary<int, Config_FurnitureCook>? _cookTable;
    private Il2CppSystem.Collections.Generic.Dictionary<int, Config_CookingRecipe>? _recipeTable;
    private (nint Pointer, int Level) _learnedKey;    // the record and level the unlocked sets were read at
    private long _learnedUntil;                       // when they are read again regardless
    private (nint Pointer, nint Agents, long RoleId, bool Chinese) _placesKey; // what a Places was built from
    private long _placesUntil;
    private Places? _places;
    private string? _forecastJson;                    // the text the last answer was parsed from
    private IReadOnlyList<Forecast> _forecasts = [];  // what the game's own estimate said
    private const float NeverSpoils = 9999f;          // days left for a food that never spoils
    private const int HotPotMode = 1;                 // Config_FurnitureCook.CookMode of hot pots
    private const int UsesPowerType = 2;              // Config_FurnitureCook.CookType of stoves that run on power

    // Say each failure kind once, not each time.
    private readonly HashSet<string> _reportedFailures = [];

    // Where each piece moved here came from, by its instance id.
    private readonly Dictionary<long, long> _origins = new();
    private int _multiPotLevel = Kitchen.ShippedMultiPotLevel; // the level that unlocks several pots; read with the catalogue

    // Rows are fetched once per config and kept.
    private readonly Dictionary<int, ItemRow> _itemRows = [];
    /// <summary>
    /// Keyed by the stove's cook config id. UseTables empties both this map and the item rows when
    /// a different config arrives.
    /// </summary>
    private readonly Dictionary<int, HashSet<int>?> _allowed = [];  // null: this stove takes whatever is set on it

    /// <summary>
    /// Learned replaces these collections rather than changing them, and only when the contents
    /// differ, so an unchanged set stays the same object between reads.
    /// </summary>
    private IReadOnlyCollection<int> _cooked = [];  // the recipes the cook has unlocked
    private IReadOnlyCollection<int> _craftUnlocked = [];  // the recipes unlocked for crafting

    /// <summary>
    /// The slice test reads _sliceEndsAt when it is called, so this one delegate serves every
    /// AdvanceCatalog visit once that field has been reset.
    /// </summary>
    public GameCooking(Action<string> log)
    {
        _log = log;
        _isSliceSpent = () => Stopwatch.GetTimestamp() >= _sliceEndsAt;
    }

    /// <summary>
    /// True only while the world, config, agent manager and leading role all exist and the world
    /// state is Region. Any exception reads as not loaded.
    /// </summary>
    public bool IsLoaded()
    {
        try { return LoadedGame() is not null; }
        catch (Exception ex) { ReportOnce("load check", ex); return false; }
    }

    /// <summary>
    /// A throwing read becomes NotReady with the read-failed text in the current language, so the
    /// exception never reaches the caller.
    /// </summary>
    public CookRead Read()
    {
        try { return ReadKitchen(); }
        catch (Exception ex) { ReportOnce("read", ex); return new CookRead.NotReady(Texts.ReadFailed.Pick(GameLanguage.IsChinese())); }
    }

    /// <summary>
    /// Moves a whole stack with the cooking quick move. It returns false when no game is loaded,
    /// when the receiving bag shows no change, or when the call throws.
    /// </summary>
    public bool MoveStack(long instanceId, long fromOwnerId, long toOwnerId) =>
        Press("move", () =>
        {
            if (LoadedGame()?.World._ItemManager is not { } items) return false;
            if (!QuickMove(items, instanceId, fromOwnerId, toOwnerId)) return false;
            // A stack moved: the bag screen is told to refresh.
            BagRefresh.Ask();
            return true;
        });

    /// <summary>Move up to <paramref name="units"/> of a stack from one owner to another.</summary>
    /// <returns>How many arrived - at most <paramref name="units"/>, and less when the game refuses a unit.</returns>
    public int MoveUnits(long instanceId, long fromOwnerId, long toOwnerId, int units)
    {
        return PressCount("move units", () =>
        {
            var game = LoadedGame();
            var items = game?.World._ItemManager;
            var moved = 0;
            var stack = instanceId;
            // The probe chooses the path once, from the first stack's config row.
            if (items is not null
                && items.GetItemData(instanceId) is { ItemCount: > 0 } probe
                && RowOf(game!.Value.Config, probe.ItemConfigId).IsUsedUp)
            {
                var used = MoveUses(items, instanceId, fromOwnerId, toOwnerId, units);
                if (used > 0) BagRefresh.Ask();
                return used;
            }

            // Each pass moves one unit and then follows the remainder's new id. The loop stops on
            // reaching units, on a refusal, or when the tracked id no longer reads as a held
            // stack.
            while (items is not null && moved < units && items.GetItemData(stack) is { ItemCount: > 0 } item)
            {
                var itemId = item.ItemConfigId;
                var countBefore = item.ItemCount;
                // This snapshot is taken before the unit moves, so the remainder's id can be
                // picked out afterwards as the one that was not there before.
                var idsBefore = IdsOf(items, fromOwnerId, itemId);

                // No single unit can be moved (one left, or no stacking support): the whole stack goes.
                bool? unitMoved = countBefore < 2 ? null : StackingUnits.MoveOne(stack, fromOwnerId, toOwnerId);
                if (unitMoved is null)
                {
                    if (!QuickMove(items, stack, fromOwnerId, toOwnerId)) break;   // the game refused, and it was logged
                    // All of countBefore is credited, so a stack of one adds exactly one. The
                    // stack id is recorded against the source owner.
                    moved += Remember(stack, fromOwnerId, countBefore);
                    break;                                  // the whole stack moved, whatever the count
                }
                // false means the stacking move ran and did nothing. Unlike the null case, no
                // whole-stack move is tried.
                if (unitMoved is false)
                {
                    _log($"stacking did not move a unit of stack {stack} from {fromOwnerId} to {toOwnerId}");
                    break;
                }
                // The id recorded here is the one that now sits in the destination; the next pass
                // works on whichever id the remainder carries.
                moved += Remember(stack, fromOwnerId, 1);
                // The rest sits in the bag under an id not printed; find it.
                stack = IdsOf(items, fromOwnerId, itemId).FirstOrDefault(id => !idsBefore.Contains(id));
            }
            if (moved > 0) BagRefresh.Ask();
            return moved;
        });
    }

    /// <summary>
    /// Moves up to units uses of a used-up item. When the game would split the item for cooking,
    /// one use is split off into a piece of its own and moved each pass. Otherwise the item itself
    /// moves once and the loop stops.
    /// </summary>
    private int MoveUses(ItemManager items, long instanceId, long fromOwnerId, long toOwnerId, int units)
    {
        var moved = 0;
        while (moved < units && items.GetItemData(instanceId) is { ItemCount: > 0 } source)
        {
            var unique = !ItemManager.WouldSplitForCooking(source);
            // A split that returns no piece yields 0, which ends the loop with a log line.
            var piece = unique ? instanceId : items.SplitItem(instanceId, 1)?.InstanceId ?? 0;
            if (piece == 0)
            {
                _log($"the game did not split a use off item {instanceId}");
                break;
            }

            var before = Holding(items, toOwnerId);
            // Success needs both a true answer from the game and a visible change in the
            // destination's stacks, units or uses.
            var isMoved = items.TryQuickMoveItem(piece, fromOwnerId, toOwnerId, false, false)
                && Holding(items, toOwnerId) != before;
            // This runs after every attempt, whether or not the piece moved.
            items.RefreshCookingPendingIfSource(fromOwnerId);
            if (!isMoved)
            {
                _log($"the game did not move a use of item {instanceId} from {fromOwnerId} to {toOwnerId}");
                // A split piece that failed to move is merged back into the source owner, so a
                // refused attempt does not leave an extra piece in the source bag.
                if (!unique) items.TryMergeIntoOwner(piece, fromOwnerId);
                break;
            }

            moved += Remember(piece, fromOwnerId, 1);
            if (unique) break;
        }
        return moved;
    }

    /// <summary>Where a moved piece came from, if a move here produced it.</summary>
    public long? OriginOf(long instanceId) => _origins.TryGetValue(instanceId, out var owner) ? owner : null;

    /// <summary>Remember the owner a moved piece came from. The map is cleared when it reaches
    /// <see cref="MaxOrigins"/>, so it stays bounded.</summary>
    private int Remember(long instanceId, long fromOwnerId, int units)
    {
        // The whole map is cleared at the cap, not just the oldest entry. With 2000 ids held, the
        // next call empties the map and leaves it holding one, and OriginOf then misses for every
        // earlier piece.
        if (_origins.Count >= MaxOrigins) _origins.Clear();
        _origins[instanceId] = fromOwnerId;
        // Returns units unchanged, so callers can add the result straight to their moved count.
        return units;
    }

    /// <summary>Move a stack through the game's cooking quick move, and tell whether the
    /// receiving bag actually changed.</summary>
    private bool QuickMove(ItemManager items, long instanceId, long fromOwnerId, long toOwnerId)
    {
        // Success is judged from the destination's (stacks, units, uses) triple, not from the call
        // itself. An unchanged triple is logged and treated as a refusal.
        var before = Holding(items, toOwnerId);
        items.OnCookingQuickMove(instanceId, fromOwnerId, toOwnerId);
        var moved = Holding(items, toOwnerId) != before;
        if (!moved) _log($"the game did not move stack {instanceId} from {fromOwnerId} to {toOwnerId}");
        return moved;
    }

    /// <summary>The ids of the stacks of one food that an owner holds.</summary>
    private static HashSet<long> IdsOf(ItemManager items, long ownerId, int configId)
    {
        // A null bag yields an empty set.
        var ids = new HashSet<long>();
        var bag = items.GetItemDataList(ownerId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
        {
            if (bag[i] is { } item && item.ItemConfigId == configId) ids.Add(item.InstanceId);
        }
        return ids;
    }

    /// <summary>
    /// Feeds one stack into a stove's fuel slots. It returns false when the furniture is gone, when
    /// it has no cooking component, or when neither the slot count nor the units held change.
    /// </summary>
    public bool AddFuel(long furnitureId, long instanceId) =>
        Press("fuel", () =>
        {
            if (FurnitureOf(LoadedGame()?.Agents, furnitureId) is not { } stove
                || stove.GetAgentComponent<CookingComponent>() is not { } cooking)
                return false;
            // Whether the fuel went in is read from the stove's slots before and after.
            var before = FuelHeld(cooking);
            stove.OnCookingFuelAdd(instanceId);
            var moved = FuelHeld(cooking) != before;
            if (moved) BagRefresh.Ask();
            else _log($"the game did not burn stack {instanceId} in stove {furnitureId}");
            return moved;
        });

    /// <summary>
    /// The checks run in order: a loaded game, the home map, a ready catalogue, then the cooking
    /// record. Each failed check returns its own answer, and only after all of them pass are the
    /// stock, the unlock sets and the stove read.
    /// </summary>
    private CookRead ReadKitchen()
    {
        if (LoadedGame() is not { } game) return new CookRead.NoGame();
        var (world, config, agents, role) = game;

        var chinese = GameLanguage.IsChinese();
        if (!IsHome(agents)) return new CookRead.NotReady(Texts.Away.Pick(chinese));

        var book = Catalog(config, chinese);
        // A null book means the sliced read is still running or is waiting out its retry time. The
        // failure flag chooses between the failed text and the loading text.
        if (book is null) return new CookRead.NotReady((_hasCatalogFailed ? Texts.ReadFailed : Texts.Loading).Pick(chinese));

        if (role.GetAgentComponent<CookingRecordComponent>() is not { } record)
            return new CookRead.NotReady(Texts.ReadFailed.Pick(chinese));
        // With no time manager the hour is taken as 0, and StackOf subtracts it when working out
        // freshness.
        var nowHour = world._GameTimeManager?.GetHour() ?? 0;
        var items = world._ItemManager;

        var places = PlacesFor(config, agents, role.InstanceId, chinese);
        // The same available list feeds both the food stock and the fuel stock, so both come from
        // one snapshot of the bags.
        var available = items?.GetAllAvailableItems(role.InstanceId);
        var stock = ReadStock(available, book, config, role.InstanceId, nowHour, places);

        // A level below 1 is raised to 1, so a fresh record counts as level one both for the
        // unlock cache and for the kitchen.
        var level = Math.Max(1, record.CookingLevel);
        Learned(book, record, level);

        return new CookRead.Ready(new Kitchen(
            book, level, _cooked, _craftUnlocked, stock,
            ReadStove(items, available, config, agents, role.InstanceId, nowHour, places),
            _multiPotLevel));
    }

    /// <summary>Which recipes the cook has unlocked, for cooking and for crafting. Walking every
    /// recipe is not done each frame: an answer is kept five seconds, and read again at once
    /// when the record or the level changes.</summary>
    private void Learned(Cookbook book, CookingRecordComponent record, int level)
    {
        // The key is the record's pointer and the level. A different record, or a level-up, misses
        // the key and forces a full walk even inside the five seconds.
        var key = (record.Pointer, level);
        var now = Environment.TickCount64;
        if (key == _learnedKey && now < _learnedUntil) return;
        var cooked = new HashSet<int>();
        var craft = new HashSet<int>();
        foreach (var id in book.Recipes.Keys)
        {
            if (record.IsRecipeUnlocked(id)) cooked.Add(id);
            if (record.IsCraftRecipeUnlocked(id)) craft.Add(id);
        }
        // Assigning only when the contents differ keeps the same collection object between reads
        // when nothing changed.
        if (!cooked.SetEquals(_cooked)) _cooked = cooked;
        if (!craft.SetEquals(_craftUnlocked)) _craftUnlocked = craft;
        _learnedKey = key;
        _learnedUntil = now + KeepMilliseconds;
    }

    /// <summary>The names of the bags, kept five seconds unless what they were built from changes.</summary>
    private Places PlacesFor(ConfigManager config, AgentManager agents, long roleId, bool isChinese)
    {
        // A change in any of the config, the agent manager, the role or the language builds a new
        // Places, which drops its per-owner name and set-apart caches.
        var key = (config.Pointer, agents.Pointer, roleId, isChinese);
        var now = Environment.TickCount64;
        if (_places is not null && key == _placesKey && now < _placesUntil) return _places;
        _places = new Places(config, agents, roleId, isChinese);
        _placesKey = key;
        _placesUntil = now + KeepMilliseconds;
        return _places;
    }

    /// <summary>
    /// Outside the Region world state the whole tuple is null, so the reads and moves that begin
    /// here do nothing in any other state.
    /// </summary>
    private static (BattleLogicWorld World, ConfigManager Config, AgentManager Agents, LeadingRole Role)? LoadedGame()
    {
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var config = GameSingleton.Existing<ConfigManager>();
        var agents = world?._AgentManager;
        var role = agents?.GetLeadingRole();
        return world is null || config is null || agents is null || role is null
            || world._GameTimeManager?.WorldStateType != WorldStateType.Region ? null
            : (world, config, agents, role);
    }

    /// <summary>The cookable stacks the cook can reach: the own bag, and bags not set apart.</summary>
    private List<Stack> ReadStock(StackList? available, Cookbook book, ConfigManager config, long roleId,
        int hour, Places places)
    {
        // A stack is kept only if it holds items, its item is in the catalogue and marked
        // cookable, and it lies in the cook's own bag or in a bag that is not set apart. The
        // Places cache answers the set-apart question per owner.
        var stock = new List<Stack>();
        for (var i = 0; available is not null && i < available.Count; i++)
        {
            if (available[i] is not { ItemCount: > 0 } item
                || !book.Items.TryGetValue(item.ItemConfigId, out var food)
                || !food.CanCook)
                continue;

            if (item.OwnerId == roleId || !places.IsSetApart(item.OwnerId))
                stock.Add(StackOf(item, config, hour, places.Name(item.OwnerId)));
        }
        return stock;
    }

    private Stove? ReadStove(ItemManager? items, StackList? available, ConfigManager config, AgentManager agents,
        long roleId, int hour, Places places)
    {
        // Returns null unless the cooking screen is up with a cooking state, its cook config row
        // exists, and the workbench owner id is nonzero. That owner's bag is the pot read below.
        var ui = Ui();
        if (ui is null || items is null || !ui.IsUIActive(CookingType)
            || ui.GetStateByUI(CookingType)?.TryCast<State_Web_Cooking>() is not { } state
            || CookRow(config, state.CookFurnitureId) is not { } cook
            || state.WorkbenchOwnerId?.Value is not { } stoveId || stoveId == 0)
            return null;

        // Everything in the pot's own bag.
        var pot = new List<Stack>();
        var bag = items.GetItemDataList(stoveId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
            if (bag[i] is { ItemCount: > 0 } item) pot.Add(StackOf(item, config, hour, places.Pot, true));

        // Values held by the screen win over config. MaxFoodCount falls back to the cook row, the
        // hot-pot and cooking flags fall back to false, and a missing bag owner becomes 0.
        return new Stove(state.CurrentFurnitureId, stoveId, state.BagOwnerId?.Value ?? 0, state.MaxFoodCount?.Value ?? cook.MaxFoodCount,
            state.HotPotMode?.Value ?? false, state.IsCooking?.Value ?? false, cook.QualityBonus,
            AllowedOn(config, state.CookFurnitureId, cook), pot, ForecastsOf(state.PredictionListJson?.Value), places.Name(state.CurrentFurnitureId),
            cook.SpeedRate, cook.HotPotCookTime,
            ReadFuel(available, config, agents, cook, state.CurrentFurnitureId, roleId, hour, places),
            StackingUnits.IsPresent);
    }

    /// <summary>
    /// Answers are cached per cook id, null included, so a stove that lists no recipes is not read
    /// again. UseTables runs first, so a config change empties the cache before it is consulted.
    /// </summary>
    private HashSet<int>? AllowedOn(ConfigManager config, int cookId, Config_FurnitureCook cook)
    {
        UseTables(config);
        if (_allowed.TryGetValue(cookId, out var set)) return set;
        // null when the stove lists no recipes of its own.
        HashSet<int>? allowed = null;
        if (cook.AllowedRecipes is { Count: > 0 } listed)
        {
            allowed = [];
            for (var i = 0; i < listed.Count; i++) allowed.Add(listed[i]);
        }
        return _allowed[cookId] = allowed;
    }

    /// <summary>The game's own estimate for the cooking screen, parsed from the text the screen
    /// holds, and parsed again only when that text changes.</summary>
    private IReadOnlyList<Forecast> ForecastsOf(string? json)
    {
        // String == compares contents, so identical text in a new string still hits the cache. On
        // the first call with null, null matches the initial null and the empty list comes back.
        if (json == _forecastJson) return _forecasts;   // unchanged since the last read
        _forecasts = Forecasts.Parse(json);
        _forecastJson = json;
        return _forecasts;
    }

    private Fuel? ReadFuel(StackList? available, ConfigManager config, AgentManager agents,
        Config_FurnitureCook cook, long furnitureId, long roleId, int hour, Places places)
    {
        // Only fuel-burning stoves get a Fuel. Power stoves and others return null even when the
        // furniture has a cooking component.
        var cooking = FurnitureOf(agents, furnitureId)?.GetAgentComponent<CookingComponent>();
        if (cook.CookType != BurnsFuelType || cooking is null) return null;

        // Kinds are the config ids of the non-empty slots, so stock is offered only for kinds
        // already burning, or for the initial kinds when nothing burns.
        var slots = cooking.GetFuelSlots();
        var kinds = new HashSet<int>();
        for (var i = 0; slots is not null && i < slots.Count; i++)
            if (slots[i] is { Count: > 0 } slot) kinds.Add(slot.ConfigId);
        // A stove with no fuel in it takes the kinds its config starts with.
        if (kinds.Count == 0 && cook.InitialFuel is { } initial)
            for (var i = 0; i < initial.Count; i++) kinds.Add(initial[i]);

        // The arguments are the slot capacity, the current slot count, the accepted kinds and the
        // reachable fuel stacks.
        return new Fuel(
            cooking.MaxFuelSlots > 0 ? cooking.MaxFuelSlots : cook.FuelSlotCount,  // MaxFuelSlots is 0 on an empty stove
            slots?.Count ?? 0,
            kinds,
            ReadFuelStock(available, config, kinds, roleId, hour, places));
    }

    /// <summary>The reachable stacks of the fuel kinds a stove takes, each offered whole.</summary>
    private List<Stack> ReadFuelStock(StackList? available, ConfigManager config, HashSet<int> kinds,
        long roleId, int hour, Places places)
    {
        // An empty kinds set skips the loop at once. Fuel must also be Burnable in its item row,
        // and the with expression replaces any per-use or single-unit count that StackOf worked
        // out with the full ItemCount.
        var fuel = new List<Stack>();
        for (var i = 0; available is not null && kinds.Count > 0 && i < available.Count; i++)
        {
            if (available[i] is not { ItemCount: > 0 } item || !kinds.Contains(item.ItemConfigId)) continue;
            if ((item.OwnerId == roleId || !places.IsSetApart(item.OwnerId))
                && RowOf(config, item.ItemConfigId).Burnable)
                fuel.Add(StackOf(item, config, hour, places.Name(item.OwnerId)) with { Count = item.ItemCount, IsByUse = false });
        }
        return fuel;
    }

    // Whether a bag is kept apart from the cook's stock (ItemManager.IsExcludedFromCostPool, the neighbor basket, a stove)
    private static bool IsSetApart(long ownerId)
    {
        // The owner is looked up afresh through the world singleton on every call. Places caches
        // the answer, so this runs once per bag per Places.
        if (ItemManager.IsExcludedFromCostPool(ownerId)) return true;
        var furniture = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetAgent(ownerId)?.TryCast<Furniture>();
        return IsNeighborBasket(furniture) || IsStove(furniture);
    }

    /// <summary>A stove is furniture with a cooking component.</summary>
    private static bool IsStove(Furniture? furniture) => furniture?.GetAgentComponent<CookingComponent>() is not null;

    /// <summary>The neighbor basket furniture.</summary>
    private static bool IsNeighborBasket(Furniture? furniture)
    {
        // A basket id of 0 or less means no basket is configured, and then no furniture matches.
        var basket = NeighborRules.GetBasketFurnitureId();
        return furniture is not null && basket > 0 && furniture.AgentConfigId == basket;
    }

    /// <summary>A furniture by its id, if it still exists.</summary>
    private static Furniture? FurnitureOf(AgentManager? agents, long furnitureId) =>
        agents?.GetAgent(furnitureId)?.TryCast<Furniture>();

    // The slot count and the units held, so a fuel add that only tops up a slot shows too.
    private static (int Length, int Held) FuelHeld(CookingComponent cooking)
    {
        // Comparing the pair catches both a new slot and extra units in an existing slot. Null
        // slots read as (0, 0).
        var slots = cooking.GetFuelSlots();
        var held = 0;
        for (var i = 0; slots is not null && i < slots.Count; i++) held += slots[i]?.Count ?? 0;
        return (slots?.Count ?? 0, held);
    }

    private Stack StackOf(ItemData item, ConfigManager config, int hour, string place, bool isInPot = false)
    {
        var row = RowOf(config, item.ItemConfigId);
        var life = row.Life;
        // Hours left are start time plus time left minus the current hour. Start 10 with 48 hours
        // left, read at hour 30, gives 28; a result of 0 or less marks the stack as spoiled. A
        // Life of 0 gives no hours and never spoils.
        double? hoursLeft = life > 0 ? item.StartTime + item.TimeLeft - hour : null;
        // A used-up item the game would split for cooking counts in uses: 4 uses shows Count 4 and
        // IsByUse true. Any other used-up item counts as 1 whatever its stack says, and pot
        // contents never count by use.
        var byUse = !isInPot && row.IsUsedUp && ItemManager.WouldSplitForCooking(item);
        var count = byUse ? item.UseTimes : row.IsUsedUp ? 1 : item.ItemCount;
        return new Stack(item.InstanceId, item.ItemConfigId, count, item.OwnerId, place, hoursLeft, hoursLeft is <= 0d, byUse);
    }

    /// <summary>An item's row, fetched once per config.</summary>
    private ItemRow RowOf(ConfigManager config, int itemId)
    {
        UseTables(config);
        if (_itemRows.TryGetValue(itemId, out var row)) return row;
        var fetched = ItemConfig(config, itemId);
        return _itemRows[itemId] = fetched is null ? default
            : new ItemRow(fetched.Life, fetched.StackLimit <= 1, fetched.Burnable);
    }

    /// <summary>
    /// Called before every table lookup. A new config pointer empties the row and allowed caches
    /// and fetches all three dictionaries again; on the same config they are fetched again only
    /// while any of them is still null.
    /// </summary>
    private void UseTables(ConfigManager config)
    {
        var current = _tablesConfig is not null && _tablesConfig.Pointer == config.Pointer;
        if (current && _itemTable is not null && _cookTable is not null && _recipeTable is not null) return;
        if (!current) { _itemRows.Clear(); _allowed.Clear(); }
        _tablesConfig = config;
        _itemTable = config._Config_Item_Dict;
        _cookTable = config._Config_FurnitureCook_Dict;
        _recipeTable = config._Config_CookingRecipe_Dict;
    }

    private Config_Item? ItemConfig(ConfigManager config, int itemId)
    {
        UseTables(config);
        return _itemTable is not null && _itemTable.TryGetValue(itemId, out var row) ? row : null;
    }

    private Config_FurnitureCook? CookRow(ConfigManager config, int cookId)
    {
        UseTables(config);
        return _cookTable is not null && _cookTable.TryGetValue(cookId, out var row) ? row : null;
    }

    private Config_CookingRecipe? RecipeRow(ConfigManager config, int recipeId)
    {
        UseTables(config);
        return _recipeTable is not null && _recipeTable.TryGetValue(recipeId, out var row) ? row : null;
    }

    private readonly record struct ItemRow(int Life, bool IsUsedUp, bool Burnable);  // Life is the days a food keeps

    /// <summary>How many stacks, units and uses an owner holds: a move changes at least one of them.</summary>
    private static (int Stacks, int Units, int Uses) Holding(ItemManager items, long ownerId)
    {
        // Null entries are skipped. A move that merges into an existing stack leaves the stack
        // count unchanged but still shows in units.
        var stacks = 0;
        var units = 0;
        var uses = 0;
        var bag = items.GetItemDataList(ownerId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
        {
            if (bag[i] is null) continue;
            stacks++;
            units += bag[i].ItemCount;
            uses += bag[i].UseTimes;
        }
        return (stacks, units, uses);
    }

    /// <summary>The game's catalogue, in the current language, read once.</summary>
    private Cookbook? Catalog(ConfigManager config, bool isChinese)
    {
        // The key pairs the config pointer with the language flag, so switching language builds a
        // new book with names in the new language.
        var key = (config.Pointer, isChinese);
        if (_catalog is not null && key == _catalogKey) return _catalog;                        // an earlier answer
        // The catalogue is read in slices across frames (AdvanceCatalog), not all at once.
        if (_catalogJob is not null && key == _catalogJobKey) return null;                      // the read is still running
        // A failed read is retried, but not before its retry time. A read for another config or
        // language is simply replaced.
        if (_hasCatalogFailed && key == _catalogJobKey && Environment.TickCount64 < _catalogRetryAt) return null;
        // Reached on a first read, on a different config or language, or on a failed read whose
        // retry time has passed. The new job replaces any job still running for another key.
        StartCatalog(config, key);
        // Even a read started just now answers null. The book appears on a later call, once
        // AdvanceCatalog has finished it.
        return null;
    }

    private void StartCatalog(ConfigManager config, (nint Pointer, bool Chinese) key)
    {
        // The key is set and the failure flag cleared before the job exists, so Catalog sees this
        // key as running. The table handles are copied into locals, so the steps keep reading this
        // config's tables even if UseTables switches later.
        _catalogJobKey = key;
        _hasCatalogFailed = false;
        UseTables(config);
        var recipeTable = _recipeTable;
        var itemTable = _itemTable;
        // CookbookBuild.Steps receives the icon gate, the recipe id list and recipe builder, the
        // item id list and an item builder that also takes the set of recipe outputs, the type and
        // rule readers, and a final callback.
        _catalogJob = new SlicedJob(CookbookBuild.Steps(
            AreIconsIn,
            () => KeysOf(recipeTable),
            id => recipeTable is not null && recipeTable.TryGetValue(id, out var recipe) && recipe is not null
                ? RecipeOf(config, recipe) : null,
            () => KeysOf(itemTable),
            (id, outputs) => itemTable is not null && itemTable.TryGetValue(id, out var item) && item is not null
                ? ItemOf(config, item, outputs) : null,
            () => ReadTypes(config),
            () => ReadRules(config),
            book =>
            {
                // Only this final callback publishes the book. The catalogue, its key and its
                // config change together, and the multi-pot level falls back to the shipped one
                // when the global setting is missing; the cast drops any fraction of Params2.
                var cfg = config.TryGet_Config_GlobalSetting("CookingMultiPot_UnlockLevel");
                _catalog = book;
                _catalogKey = key;
                _catalogConfig = config;
                _multiPotLevel = cfg is not null ? (int)cfg.Params2 : Kitchen.ShippedMultiPotLevel;
                _log($"read {book.Items.Count} foods and dishes, {book.Recipes.Count} recipes, {book.Types.Count} food types");
            }));
    }

    /// <summary>Start the catalogue read early, so it is ready before the player needs it.</summary>
    public void WarmCatalog()
    {
        try
        {
            // Calling Catalog is enough: on a miss it starts the job, and AdvanceCatalog does the
            // work on later frames.
            if (LoadedGame() is { } game) Catalog(game.Config, GameLanguage.IsChinese());
        }
        catch (Exception ex) { ReportOnce("cookbook warm-up", ex); }
    }

    /// <summary>The read's share of a frame: two milliseconds of work on the catalogue.</summary>
    public void AdvanceCatalog()
    {
        // Each call sets a fresh deadline SliceTicks ahead. The job runs steps until the shared
        // predicate sees that deadline pass, and a true return means it has finished, which clears
        // the job.
        if (_catalogJob is null) return;
        try
        {
            _sliceEndsAt = Stopwatch.GetTimestamp() + SliceTicks;
            if (_catalogJob.Advance(_isSliceSpent)) _catalogJob = null;
        }
        // A failure is remembered, so a later read may start again once the retry time has passed.
        catch (Exception ex)
        {
            ReportOnce("cookbook read", ex);
            _catalogJob = null;
            _hasCatalogFailed = true;
            _catalogRetryAt = Environment.TickCount64 + CatalogRetryMilliseconds;
        }
    }

    /// <summary>A table's ids, copied - the read walks them across frames.</summary>
    private static IReadOnlyList<int> KeysOf<T>(Il2CppSystem.Collections.Generic.Dictionary<int, T>? table)
    {
        var ids = new List<int>();
        if (table is not null)
            foreach (var key in table.Keys) ids.Add(key);
        return ids;
    }

    /// <summary>
    /// An item enters the book as cookable when it is food, is marked CanCook and has no cut
    /// product. Otherwise it enters only if some recipe produces it, marked as not cookable, and
    /// anything else is left out.
    /// </summary>
    private Item? ItemOf(ConfigManager config, Config_Item row, IReadOnlySet<int> outputs)
    {
        var cooking = row.Category == FoodCategory && row.CanCook && row.CutProductId <= 0;
        if (!cooking && !outputs.Contains(row.ID)) return null;

        return new Item(row.ID, ItemName(config, row), ItemIcon(row), row.SubCategory, row.Life, cooking, Gives(row));
    }

    private static Recipe? RecipeOf(ConfigManager config, Config_CookingRecipe row)
    {
        var name = Translate(config, row.RecipeName) ?? NonEmpty(row.RecipeName_Local) ?? $"Recipe {row.ID}";

        // Result items by quality, in the order fail, normal, good, perfect, so index 0 is the
        // failed dish.
        var quality = new[] { row.FailItemID, row.NormalItemID, row.GoodItemID, row.PerfectItemID };
        return new Recipe(row.ID, name, Ints(row.SpecificItems), Ints(row.TagCombo),
            row.Tier, Ints(row.QualityMap), row.craft_level, row.show_level,
            row.CookTime, quality, GroupOf(row.ID));
    }

    /// <summary>The codex group's representative recipe, or 0 when the recipe is its own.</summary>
    private static int GroupOf(int recipeId)
    {
        // A throwing grouping lookup counts as a recipe of its own, 0, so one bad entry cannot
        // stop the catalogue read.
        try
        {
            var representative = DishCodexGrouping.Representative(recipeId);
            return representative == recipeId ? 0 : representative;
        }
        catch (Exception) { return 0; }
    }

    private List<FoodType> ReadTypes(ConfigManager config)
    {
        var types = new List<FoodType>();
        var table = config._Config_FoodType_Dict;
        if (table is null) return types;

        // Icons() resolves against the scanned index once the icon gate has let the read through,
        // and against the empty index before that.
        foreach (var row in table.Values)
        {
            if (row is not null)
                types.Add(new FoodType(row.ID,
                    Translate(config, row.Name) ?? NonEmpty(row.Name_Local) ?? $"Type {row.ID}",
                    Icons().Resolve(NonEmpty(row.IT_Icon))));
        }

        return types;
    }
    private static QualityRules ReadRules(ConfigManager config)
    {
        // Each bonus takes Params1 of its global setting and falls back to the shipped value only
        // when that setting is missing; seasoning takes both of its params. Quality floors come
        // from the level table keyed by level, and the shipped floors are used only when that
        // table gives no rows.
        var shipped = QualityRules.Shipped;
        var fresh = config.TryGet_Config_GlobalSetting("CookingQuality_FreshBonus");
        var rotten = config.TryGet_Config_GlobalSetting("CookingQuality_RottenPenalty");
        var seasoning = config.TryGet_Config_GlobalSetting("CookingQuality_SeasoningBonus");
        var exact = config.TryGet_Config_GlobalSetting("CookingQuality_ExactMatchBonus");
        var floors = new Dictionary<int, int>();
        if (config._Config_CookingLv_Dict is { } levels)
            foreach (var row in levels.Values)
                if (row is not null) floors[row.Lv] = row.QualityFloor;
        return new QualityRules(
            fresh?.Params1 ?? shipped.Fresh, rotten?.Params1 ?? shipped.Rotten,
            seasoning?.Params1 ?? shipped.SeasoningFirst, seasoning?.Params2 ?? shipped.SeasoningRatio,
            exact?.Params1 ?? shipped.Exact,
            floors.Count > 0 ? floors : shipped.Floors);
    }

    private static List<int> Ints(Il2CppSystem.Collections.Generic.List<int>? list)
    {
        var ids = new List<int>();
        for (var i = 0; list is not null && i < list.Count; i++) ids.Add(list[i]);
        return ids;
    }

    /// <summary>
    /// False when the current map is not the home map, or when the check throws.
    /// </summary>
    private bool IsHome(AgentManager agents)
    {
        try { return agents.IsHomeMap(ExploreSearchStateManager.GetCurrentMapId()); }
        catch (Exception ex) { ReportOnce("home check", ex); return false; }
    }

    private int PressCount(string operation, Func<int> press)
    {
        try { return press(); }
        catch (Exception ex) { ReportOnce(operation, ex); return 0; }
    }

    /// <summary>
    /// Each operation name is its own failure kind in ReportOnce, so a move failure is still logged
    /// after a fuel failure.
    /// </summary>
    private bool Press(string operation, Func<bool> press)
    {
        try { return press(); }
        catch (Exception ex) { ReportOnce(operation, ex); return false; }
    }

    private static string ItemName(ConfigManager config, Config_Item item) =>
        Translate(config, item.ItemName) ?? NonEmpty(item.ItemName_Local) ?? NonEmpty(item.ItemName) ?? $"Item {item.ID}";

    private string? ItemIcon(Config_Item item) =>
        Icons().Resolve(NonEmpty(item.WebIcon) ?? NonEmpty(item.Icon));

    /// <summary>The five values an item shows, rounded.</summary>
    private static int[] Gives(Config_Item item) =>
        Array.ConvertAll(new[] { item.ValueDisplay1, item.ValueDisplay2, item.ValueDisplay3, item.ValueDisplay4, item.ValueDisplay5 }, value => (int)Math.Round(value));

    // ---------------------------------------------------------- IKitchenWatch

    public bool IsCookingScreenOpen()
    {
        try
        {
            var ui = Ui();
            return ui is not null && ui.IsUIActive(CookingType);
        }
        catch (Exception ex) { ReportOnce("cooking screen check", ex); return false; }
    }

    /// <summary>A fingerprint of the cooking screen's state and the game hour; 0 while the screen is closed.</summary>
    public ulong ScreenStamp()
    {
        // A change in any of these values gives a different stamp, so equal stamps mean none of
        // these inputs changed, barring hash collisions.
        try
        {
            var ui = Ui();
            if (ui is null || !ui.IsUIActive(CookingType)
                || ui.GetStateByUI(CookingType)?.TryCast<State_Web_Cooking>() is not { } state)
                return 0;
            // A missing hour is taken as -1, which keeps it apart from hour 0.
            var hour = GameSingleton.Existing<BattleLogicWorld>()?._GameTimeManager?.GetHour() ?? -1;
            var stamp = 0xcbf29ce484222325UL;                       // FNV-1a 64
            stamp = Mix(stamp, state.Pointer.ToInt64());            // the state object, replaced on open
            stamp = Mix(stamp, state.CurrentFurnitureId);
            stamp = Mix(stamp, state.CookFurnitureId);
            stamp = Mix(stamp, state.WorkbenchOwnerId?.Value ?? 0);
            stamp = Mix(stamp, state.BagOwnerId?.Value ?? 0);
            stamp = Mix(stamp, state.MaxFoodCount?.Value ?? -1);
            stamp = Mix(stamp, (state.HotPotMode?.Value ?? false) ? 1 : 0);
            stamp = Mix(stamp, (state.IsCooking?.Value ?? false) ? 1 : 0);
            stamp = Mix(stamp, hour);
            // 0 is kept for a closed screen, so a hash that lands on 0 is reported as 1.
            return stamp == 0 ? 1 : stamp;
        }
        catch (Exception ex)
        {
            ReportOnce("cooking screen print", ex);
            return 0;
        }
    }

    /// <summary>
    /// Each value is folded in as one 64-bit word, XOR first and then multiplied by the prime,
    /// wrapping on overflow; negative values wrap through the ulong cast.
    /// </summary>
    private static ulong Mix(ulong stamp, long value) => (stamp ^ (ulong)value) * 0x100000001b3UL;  // FNV prime

    /// <summary>
    /// Built lazily and held in a static, so every instance shares one type handle.
    /// </summary>
    private static Il2CppSystem.Type CookingType => _cookingType ??= Il2CppType.Of<WebUI_Cooking>();

    /// <summary>The game's UI system while it exists; read again only when the object behind it changed.</summary>
    private ReduxUISystem? Ui()
    {
        nint pointer = GameSingleton.Pointer<ReduxUISystem>();
        if (pointer != _uiPointer)
        {
            _uiPointer = pointer;
            _ui = GameSingleton.Existing<ReduxUISystem>();
        }

        return _ui;
    }

    /// <summary>One slice of a frame's time: two milliseconds.</summary>
    private static readonly long SliceTicks = (long)(Stopwatch.Frequency * 2.0 / 1000);

    /// <summary>
    /// Until the scan settles, icons resolve against the empty index.
    /// </summary>
    private IconIndex Icons() => _icons ?? IconIndex.Empty;

    /// <summary>Whether the web-icon name list is in. The first call starts the read on a worker
    /// thread; until it settles, the catalogue read waits.</summary>
    private bool AreIconsIn()
    {
        // Calls made while the scan runs return false without starting another read, because the
        // task is kept in _iconScan.
        if (_icons is not null) return true;
        _iconScan ??= StartIconScan();
        if (!_iconScan.IsCompleted) return false;
        // A failed or cancelled scan folds into the empty index: no icons, not a crash.
        var (icons, note) = _iconScan.Status == TaskStatus.RanToCompletion ? _iconScan.Result
            : (IconIndex.Empty, $"no web icons, foods and dishes will show letters instead: " +
                                $"{_iconScan.Exception?.GetBaseException().Message ?? "the read was cancelled"}");
        // Once settled, the index is kept and the task dropped, so later calls return true at the
        // first check.
        _icons = icons;
        _iconScan = null;
        _log(note);
        return true;
    }

    private static Task<(IconIndex Icons, string Note)> StartIconScan()
    {
        try { return WebIcons.StartScan(); }  // the directory read may throw before its task exists
        catch (Exception ex) { return Task.FromResult((IconIndex.Empty, $"no web icons, foods and dishes will show letters instead: {ex.Message}")); }
    }

    private static string? Translate(ConfigManager config, string? key)
    {
        // A lookup that comes back empty or equal to its key counts as untranslated, which lets
        // callers fall through to the next name source.
        if (string.IsNullOrEmpty(key)) return null;
        var text = config.GetLocalTxt(key);
        return !string.IsNullOrEmpty(text) && text != key ? text : null;
    }

    private static string? NonEmpty(string? text) => string.IsNullOrWhiteSpace(text) ? null : text;

    private void ReportOnce(string operation, Exception ex)
    {
        // The set holds operation names, not messages, so a second, different exception from the
        // same operation is never logged.
        if (_reportedFailures.Add(operation)) _log($"{operation} failed (each kind reported once): {ex}");
    }

    // -------------------------------------------------- finished dishes

    /// <summary>Finished dishes waiting in the pots that are not cooking.</summary>
    public IReadOnlyList<ReadyDish> WaitingDishes()
    {
        try { return ReadWaitingDishes(); }
        catch (Exception ex) { ReportOnce("finished dish read", ex); return []; }
    }

    /// <summary>Where each storage furniture stands for a dish right now.</summary>
    public IReadOnlyList<DishStorage> ShelvesFor(ReadyDish dish)
    {
        try { return ReadShelves(dish); }
        catch (Exception ex) { ReportOnce("storage rank", ex); return []; }
    }

    /// <summary>Put a dish where the player decided, through the game's own quick move.</summary>
    public bool Move(ReadyDish dish, long toOwnerId) =>
        Press("dish move", () =>
        {
            // The quick move is called with true as its first flag, unlike in MoveUses, and
            // success is taken from its return value alone.
            if (LoadedGame() is not { World._ItemManager: { } items }
                || !items.TryQuickMoveItem(dish.InstanceId, dish.StoveId, toOwnerId, true, false))
                return false;
            BagRefresh.Ask();
            return true;
        });

    /// <summary>
    /// This needs the home map and both the item and codex managers. Only pots whose cooking
    /// component reports not cooking are scanned.
    /// </summary>
    private List<ReadyDish> ReadWaitingDishes()
    {
        var found = new List<ReadyDish>();
        if (LoadedGame() is not { } session || !IsHome(session.Agents)
            || session.World._ItemManager is not { } items
            || session.World._CodexManager is not { } codex)
            return found;
        var config = session.Config;

        // Every pot that is not cooking, and every dish in its bag.
        foreach (var pot in HomeBagFurnitures(session.Agents))
        {
            if (pot.GetAgentComponent<CookingComponent>() is not { } component || component.IsCooking) continue;
            var bag = items.GetItemDataList(pot.InstanceId);
            for (var i = 0; bag is not null && i < bag.Count; i++)
            {
                if (bag[i] is not { ItemCount: > 0 } item || !IsDish(config, codex, item.ItemConfigId)) continue;
                // The ! relies on IsDish having just found the row for this id in the same config.
                found.Add(new ReadyDish(item.InstanceId, item.ItemConfigId, ItemName(config, ItemConfig(config, item.ItemConfigId)!), pot.InstanceId));
            }
        }
        return found;
    }

    private bool IsDish(ConfigManager config, CodexManager codex, int itemId)
    {
        // A dish is an item that cannot itself be cooked and that the codex knows as a cooking
        // output. An unknown item id is not a dish.
        if (ItemConfig(config, itemId) is not { } row || row.CanCook) return false;
        return codex.IsCookingOutput(itemId);
    }

    private List<DishStorage> ReadShelves(ReadyDish dish)
    {
        var storage = new List<DishStorage>();
        // Empty when the dish is no longer in the stove bag it was found in.
        if (LoadedGame() is not { } session || session.World._ItemManager is not { } items
            || Find(items, dish) is not { } item) return storage;
        var (_, config, agents, role) = session;
        var chinese = GameLanguage.IsChinese();

        var food = ItemConfig(config, dish.ItemId);
        var places = PlacesFor(config, agents, role.InstanceId, chinese);
        // Days left are worked out once and reused for every shelf's rank.
        var daysLeft = DaysLeft(food?.Life ?? 0, item);
        // current and maximum are passed by ref into each TryGetPutRank and copied into a PutRank
        // only when that call succeeds; a failed call leaves the rank null.
        int current = 0, maximum = 0;
        foreach (var furniture in HomeBagFurnitures(agents))
        {
            if (furniture.GetAgentComponent<CookingComponent>() is not null) continue;   // pot
            if (ItemManager.IsExcludedFromCostPool(furniture.InstanceId)) continue;
            var tag = furniture.GetAgentComponent<FurnitureTagComponent>();
            var rank = food is not null && tag is not null
                       && tag.TryGetPutRank(furniture.AgentConfigId, food, daysLeft,
                                            ref current, ref maximum)
                ? new PutRank(current, maximum) : (PutRank?)null;
            // Holds tells whether the shelf already has some of this food.
            storage.Add(new DishStorage(furniture.InstanceId, places.Name(furniture.InstanceId), rank, Holds(items, furniture.InstanceId, dish.ItemId)));
        }
        return storage;
    }

    private static ItemData? Find(ItemManager items, ReadyDish dish)
    {
        var bag = items.GetItemDataList(dish.StoveId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
            if (bag[i]?.InstanceId == dish.InstanceId) return bag[i];
        return null;
    }

    /// <summary>Every furniture with a bag on the home map, except the neighbor basket.</summary>
    private static List<Furniture> HomeBagFurnitures(AgentManager agents)
    {
        var all = agents.GetFurnituresWithBag(agents.GetHomeMapId(), true, true, false);
        var furnitures = new List<Furniture>();
        for (var i = 0; all is not null && i < all.Count; i++)
            if (all[i] is not null && !IsNeighborBasket(all[i])) furnitures.Add(all[i]);
        return furnitures;
    }

    private static bool Holds(ItemManager items, long ownerId, int itemId)
    {
        var bag = items.GetItemDataList(ownerId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
            if (bag[i] is { ItemCount: > 0 } held && held.ItemConfigId == itemId) return true;
        return false;
    }

    /// <summary>Days until the stack rots.</summary>
    private static float DaysLeft(int life, ItemData item)
    {
        // A Life below 1 reads as never spoiling. Otherwise the hours left are scaled by the
        // preset shelf scale, which defaults to 1, and divided by 24: 36 hours left at scale 2
        // gives 3 days, and a deadline already past clamps to 0.
        if (life < 1) return NeverSpoils;
        var scale = item.PresetShelfScale > 0 ? item.PresetShelfScale : 1f;
        return Math.Max(0, (item.TimeLeft + item.StartTime - Furniture.GetCompressorNowHours()) * scale / 24f);
    }

    // ---------------------------------------------------------------- ICookGame
    // Idle pots that could be started, and starting them.

    public IReadOnlyList<IdleStove> IdleStoves()
    {
        try { return ReadIdleStoves(); }
        catch (Exception ex) { ReportOnce("idle stove read", ex); return []; }
    }

    /// <summary>Start an idle pot through the game's own method, with the recipes the game
    /// accepts for what is in it.</summary>
    public bool Start(long furnitureId, IReadOnlyList<int> recipeIds) => Press("start", () =>
    {
        // Rejects a missing furniture, a missing cooking component, an unloaded game, or a pot
        // already cooking.
        if (FurnitureOf(LoadedGame()?.Agents, furnitureId) is not { } stove
            || stove.GetAgentComponent<CookingComponent>() is not { } cooking
            || LoadedGame() is not { Config: var config, World._ItemManager: { } items }
            || cooking.IsCooking) return false;
        var requested = new Il2CppSystem.Collections.Generic.List<int>();
        foreach (var id in recipeIds) requested.Add(id);
        var cook = CookRow(config, cooking.CookFurnitureId);
        // The game checks the requested ids against the pot's contents and the cook row; the first
        // accepted id sets the duration.
        var accepted = cook is null ? null : stove.ValidateClientRecipeIds(
            requested, items.GetItemDataList(furnitureId), cook);
        var recipe = accepted is { Count: > 0 } ? RecipeRow(config, accepted[0]) : null;
        // Both rows are needed before starting. The duration is the recipe's cook time divided by
        // the stove's speed rate, so 60 at rate 1.5 gives 40, and a rate of 0 or less divides by
        // 1.
        if (cook is null || recipe is null)
        {
            _log($"stove {furnitureId} was not started: its pot is none of recipes {string.Join(",", recipeIds)}");
            return false;
        }

        // The cooking time runs at the stove's own speed.
        stove.OnCookingStart(new CookingStartData
        {
            RecipeIds = accepted!,
            CookDuration = recipe.CookTime / (cook.SpeedRate > 0 ? cook.SpeedRate : 1),
        });
        // Only the accepted ids are sent, and success is read back from the cooking flag
        // afterwards.
        return cooking.IsCooking;
    });

    private List<IdleStove> ReadIdleStoves()
    {
        var idle = new List<IdleStove>();
        if (LoadedGame() is not { } session || !IsHome(session.Agents)
            || session.World._ItemManager is not { } items) return idle;
        var (world, config, _, _) = session;

        var places = PlacesFor(config, session.Agents, session.Role.InstanceId, GameLanguage.IsChinese());
        var open = OpenStoveId();
        // Every pot on the home map that is idle, empty and not a hot pot.
        foreach (var furniture in HomeBagFurnitures(session.Agents))
        {
            // A pot with a pending product is skipped too, because it has a dish to hand over
            // first.
            if (furniture.GetAgentComponent<CookingComponent>() is not { } cooking
                || cooking.IsCooking || cooking.HasPendingProduct) continue;  // the pot has started, or has a dish to give first
            if (CookRow(config, cooking.CookFurnitureId) is not { } cook
                || cook.CookMode == HotPotMode
                || HoldsAnything(items, furniture.InstanceId)) continue;
            var allowed = AllowedOn(config, cooking.CookFurnitureId, cook);
            // The stove is described from config alone: the furniture id serves as both stove and
            // pot, with no bag owner, an empty pot, no forecasts and no fuel.
            var stove = new Stove(furniture.InstanceId, furniture.InstanceId, 0, cook.MaxFoodCount,
                false, false, cook.QualityBonus, allowed, [], [], places.Name(furniture.InstanceId),
                cook.SpeedRate, cook.HotPotCookTime, null, StackingUnits.IsPresent);
            // Marked open when it is the furniture the cooking screen shows.
            idle.Add(new IdleStove(stove, furniture.InstanceId == open, HasHeat(world, cook, cooking)));
        }
        return idle;
    }

    /// <summary>Whether an owner's bag holds anything.</summary>
    private static bool HoldsAnything(ItemManager items, long ownerId)
    {
        var bag = items.GetItemDataList(ownerId);
        for (var i = 0; bag is not null && i < bag.Count; i++)
            if (bag[i] is { ItemCount: > 0 }) return true;
        return false;
    }

    /// <summary>Whether this pot has heat: a power stove while the power is on, a fuel stove
    /// while a slot holds fuel, any other stove always.</summary>
    private static bool HasHeat(BattleLogicWorld world, Config_FurnitureCook cook, CookingComponent cooking)
    {
        // A power stove counts as heated when there is no power manager at all.
        if (cook.CookType == UsesPowerType) return world._PowerManager is not { } power || !power.IsPowerOff();
        if (cook.CookType != BurnsFuelType) return true;
        var slots = cooking.GetFuelSlots();
        for (var i = 0; slots is not null && i < slots.Count; i++)
            if (slots[i] is { Count: > 0 }) return true;    // a slot may stand empty
        return false;
    }

    /// <summary>The furniture the player has open, while its screen is up.</summary>
    private long OpenStoveId()
    {
        // 0 while the cooking screen is closed, so no idle pot is marked open then.
        var ui = Ui();
        if (ui is null || !ui.IsUIActive(CookingType)) return 0;
        return ui.GetStateByUI(CookingType)?.TryCast<State_Web_Cooking>()?.CurrentFurnitureId ?? 0;
    }

    /// <summary>What each bag is called on screen, and whether it is set apart, cached per owner.</summary>
    private sealed class Places
    {
        private readonly ConfigManager _config;
        private readonly AgentManager _agents;
        private readonly long _roleId;
        private readonly bool _isChinese;
        private readonly Dictionary<long, string> _names = new();
        private readonly Dictionary<long, bool> _setApart = new();

        public Places(ConfigManager config, AgentManager agents, long roleId, bool isChinese)
        {
            _config = config;
            _agents = agents;
            _roleId = roleId;
            _isChinese = isChinese;
        }

        public string Pot => Texts.Pot.Pick(_isChinese);

        /// <summary>
        /// The cook's own bag always gets the bag text. Other owners are cached, and fall back to
        /// the storage text when the furniture or its config row gives no translated name.
        /// </summary>
        public string Name(long ownerId)
        {
            if (ownerId == _roleId) return Texts.Bag.Pick(_isChinese);
            if (_names.TryGetValue(ownerId, out var name)) return name;
            var found = FurnitureName(ownerId) ?? Texts.Storage.Pick(_isChinese);
            _names[ownerId] = found;
            return found;
        }

        public bool IsSetApart(long ownerId)
        {
            if (_setApart.TryGetValue(ownerId, out var apart)) return apart;
            // The static check runs at most once per owner for the life of this Places.
            return _setApart[ownerId] = GameCooking.IsSetApart(ownerId);
        }

        private string? FurnitureName(long ownerId)
        {
            var furniture = _agents.GetAgent(ownerId)?.TryCast<Furniture>();
            var table = _config._Config_Furniture_Dict;
            // Without the furniture, the table or a row for its config id, there is no name, and
            // Name uses the storage text.
            if (furniture is null || table is null || !table.ContainsKey(furniture.AgentConfigId)) return null;
            return Translate(_config, table[furniture.AgentConfigId]?.Name);
        }
    }
}
