/*
 * Stand-in for the game's items (GameCore.HotUpdate.Battle.Logic): every owner's bag, and the moves
 * the cooking screen makes between them. A pot takes no more stacks than its stove has slots, and
 * takes nothing while it cooks.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic
{
    /// <summary>One stack in a bag. Times are in game hours.</summary>
    public sealed class ItemData : Il2CppObjectBase
    {
        public long InstanceId { get; init; } = GameIds.Next();

        public int ItemConfigId { get; init; }

        public int ItemCount { get; set; } = 1;

        /// <summary>Uses left of an item that is used up, such as a bottle.</summary>
        public int UseTimes { get; set; } = 1;

        public long OwnerId { get; set; }

        public float StartTime { get; set; }

        public float TimeLeft { get; set; }

        public float PresetShelfScale { get; set; } = 1f;
    }

    /// <summary>Every owner's bag.</summary>
    public sealed class ItemManager : Il2CppObjectBase
    {
        private readonly List<ItemData> _items = new();

        /// <summary>Owners whose bags cooking never draws on; the host sets them apart.</summary>
        public static HashSet<long> Excluded { get; } = new();

        /// <summary>How many times the cooking screen was told its pending source changed.</summary>
        public int PendingRefreshes { get; private set; }

        /// <summary>Puts a new stack in an owner's bag, with its shelf life starting now.</summary>
        public ItemData Create(long ownerId, int itemConfigId, int count, float? hoursLeft = null, int useTimes = 1)
        {
            var row = ConfigManager.Instance._Config_Item_Dict.TryGetValue(itemConfigId, out var found) ? found : null;
            var item = new ItemData
            {
                ItemConfigId = itemConfigId,
                ItemCount = count,
                UseTimes = useTimes,
                OwnerId = ownerId,
                StartTime = (float)BattleLogicWorld.Instance._GameTimeManager.Hours,
                TimeLeft = hoursLeft ?? (row?.Life ?? 0) * 24f,
            };
            _items.Add(item);
            return item;
        }

        public ItemData? GetItemData(long instanceId) => _items.FirstOrDefault(item => item.InstanceId == instanceId);

        public Il2CppSystem.Collections.Generic.List<ItemData> GetItemDataList(long ownerId) => ListOf(_items.Where(item => item.OwnerId == ownerId));

        /// <summary>The role's bag and every furniture bag.</summary>
        public Il2CppSystem.Collections.Generic.List<ItemData> GetAllAvailableItems(long roleId)
        {
            var agents = BattleLogicWorld.Instance._AgentManager;
            return ListOf(_items.Where(item => item.OwnerId == roleId || agents.GetAgent(item.OwnerId) is Furniture));
        }

        /// <summary>The cooking screen's quick move of a whole stack.</summary>
        public void OnCookingQuickMove(long instanceId, long fromOwnerId, long toOwnerId) =>
            TryQuickMoveItem(instanceId, fromOwnerId, toOwnerId, false, false);

        /// <summary>Moves a whole stack, and says whether it moved.</summary>
        public bool TryQuickMoveItem(long instanceId, long fromOwnerId, long toOwnerId, bool isFromCooking, bool isSilent)
        {
            if (GetItemData(instanceId) is not { } item || item.OwnerId != fromOwnerId || fromOwnerId == toOwnerId || !Takes(toOwnerId))
            {
                return false;
            }

            item.OwnerId = toOwnerId;
            return true;
        }

        /// <summary>Splits some off a stack (uses of an item that is used up) into a stack of its own.</summary>
        public ItemData? SplitItem(long instanceId, int count)
        {
            if (GetItemData(instanceId) is not { } item)
            {
                return null;
            }

            var byUse = IsUsedUp(item);
            if ((byUse ? item.UseTimes : item.ItemCount) <= count)
            {
                return null;
            }

            var piece = new ItemData
            {
                ItemConfigId = item.ItemConfigId,
                ItemCount = byUse ? 1 : count,
                UseTimes = byUse ? count : item.UseTimes,
                OwnerId = item.OwnerId,
                StartTime = item.StartTime,
                TimeLeft = item.TimeLeft,
                PresetShelfScale = item.PresetShelfScale,
            };
            if (byUse)
            {
                item.UseTimes -= count;
            }
            else
            {
                item.ItemCount -= count;
            }

            _items.Add(piece);
            return piece;
        }

        /// <summary>Puts a piece back into a stack of the same item that an owner holds.</summary>
        public bool TryMergeIntoOwner(long instanceId, long ownerId)
        {
            if (GetItemData(instanceId) is not { } piece)
            {
                return false;
            }

            var into = _items.FirstOrDefault(item => item != piece && item.OwnerId == ownerId && item.ItemConfigId == piece.ItemConfigId);
            if (into is null)
            {
                piece.OwnerId = ownerId;
                return true;
            }

            if (IsUsedUp(piece))
            {
                into.UseTimes += piece.UseTimes;
            }
            else
            {
                into.ItemCount += piece.ItemCount;
            }

            _items.Remove(piece);
            return true;
        }

        public void RefreshCookingPendingIfSource(long ownerId) => PendingRefreshes++;

        /// <summary>Takes one unit off a stack, dropping the stack when it is empty.</summary>
        public bool TakeOne(long instanceId)
        {
            if (GetItemData(instanceId) is not { ItemCount: > 0 } item)
            {
                return false;
            }

            if (--item.ItemCount == 0)
            {
                _items.Remove(item);
            }

            return true;
        }

        /// <summary>Empties an owner's bag.</summary>
        public void Clear(long ownerId) => _items.RemoveAll(item => item.OwnerId == ownerId);

        /// <summary>Whether cooking would split a use off this item: one used up, with more than one use left.</summary>
        public static bool WouldSplitForCooking(ItemData item) => IsUsedUp(item) && item.UseTimes > 1;

        public static bool IsExcludedFromCostPool(long ownerId) => Excluded.Contains(ownerId);

        private static bool IsUsedUp(ItemData item) =>
            ConfigManager.Instance._Config_Item_Dict.TryGetValue(item.ItemConfigId, out var row) && row.StackLimit <= 1;

        /// <summary>A pot takes no stack past its slots, and nothing while it cooks.</summary>
        private bool Takes(long ownerId)
        {
            if (BattleLogicWorld.Instance._AgentManager.GetAgent(ownerId)?.GetAgentComponent<CookingComponent>() is not { } pot)
            {
                return true;
            }

            return !pot.IsCooking && _items.Count(item => item.OwnerId == ownerId) < pot.MaxFoodCount;
        }

        private static Il2CppSystem.Collections.Generic.List<ItemData> ListOf(IEnumerable<ItemData> items)
        {
            var list = new Il2CppSystem.Collections.Generic.List<ItemData>();
            foreach (var item in items)
            {
                list.Add(item);
            }

            return list;
        }
    }
}
