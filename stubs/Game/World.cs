/*
 * Stand-in for the game's world (GameCore.HotUpdate.Battle.Logic): the clock, the map, the agents
 * (the leading role and the furniture) with their components, and the power grid. The host fills it
 * and calls Tick once a frame; the clock moves, and pots whose time is up finish their dishes.
 */
using GameCore.HotUpdate.Codex;
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate.Battle.Logic
{
    public enum WorldStateType
    {
        None,
        Menu,
        Region,
    }

    /// <summary>The running world.</summary>
    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public ItemManager _ItemManager = new();
        public AgentManager _AgentManager = new();
        public GameTimeManager _GameTimeManager = new();
        public CodexManager _CodexManager = new();
        public PowerManager _PowerManager = new();

        /// <summary>One frame: the clock moves on and every pot whose time is up finishes.</summary>
        public void Tick(float seconds)
        {
            _GameTimeManager.Seconds += seconds;
            foreach (var agent in _AgentManager.All.ToList())
            {
                agent.GetAgentComponent<CookingComponent>()?.Tick();
            }
        }
    }

    /// <summary>The game's clock, in seconds of game time.</summary>
    public sealed class GameTimeManager : Il2CppObjectBase
    {
        public double Seconds { get; set; }

        public WorldStateType WorldStateType { get; set; } = WorldStateType.Region;

        public double Hours => Seconds / 3600d;

        public int GetHour() => (int)Math.Floor(Hours);
    }

    public sealed class PowerManager : Il2CppObjectBase
    {
        public bool IsOff { get; set; }

        public bool IsPowerOff() => IsOff;
    }

    /// <summary>Where the player is.</summary>
    public static class ExploreSearchStateManager
    {
        public static long CurrentMapId { get; set; }

        public static long GetCurrentMapId() => CurrentMapId;
    }

    public static class NeighborRules
    {
        /// <summary>The furniture config id of the neighbour's basket; 0 for none.</summary>
        public static int BasketFurnitureId { get; set; }

        public static int GetBasketFurnitureId() => BasketFurnitureId;
    }

    /// <summary>The ids the world gives its agents and items, one sequence for both.</summary>
    public static class GameIds
    {
        private static long _next = 1000;

        public static long Next() => Interlocked.Increment(ref _next);
    }

    /// <summary>Everyone and everything placed in the world.</summary>
    public sealed class AgentManager : Il2CppObjectBase
    {
        private readonly Dictionary<long, Agent> _agents = new();

        public long HomeMapId { get; set; } = 1;

        public IEnumerable<Agent> All => _agents.Values;

        public T Add<T>(T agent) where T : Agent
        {
            _agents[agent.InstanceId] = agent;
            return agent;
        }

        public LeadingRole? GetLeadingRole() => _agents.Values.OfType<LeadingRole>().FirstOrDefault();

        public Agent? GetAgent(long instanceId) => _agents.TryGetValue(instanceId, out var agent) ? agent : null;

        public long GetHomeMapId() => HomeMapId;

        public bool IsHomeMap(long mapId) => mapId == HomeMapId;

        /// <summary>The furniture standing on a map; every furniture here has a bag.</summary>
        public Il2CppSystem.Collections.Generic.List<Furniture> GetFurnituresWithBag(long mapId, bool withStorage, bool withCooking, bool withOthers)
        {
            var found = new Il2CppSystem.Collections.Generic.List<Furniture>();
            foreach (var furniture in _agents.Values.OfType<Furniture>())
            {
                if (furniture.MapId == mapId)
                {
                    found.Add(furniture);
                }
            }

            return found;
        }
    }

    /// <summary>Something placed in the world, with components.</summary>
    public abstract class Agent(int agentConfigId) : Il2CppObjectBase
    {
        private readonly List<AgentComponent> _components = new();

        public long InstanceId { get; } = GameIds.Next();

        public int AgentConfigId { get; } = agentConfigId;

        public T Add<T>(T component) where T : AgentComponent
        {
            component.Owner = this;
            _components.Add(component);
            return component;
        }

        public T? GetAgentComponent<T>() where T : AgentComponent => _components.OfType<T>().FirstOrDefault();
    }

    public abstract class AgentComponent : Il2CppObjectBase
    {
        public Agent Owner { get; internal set; } = null!;
    }

    /// <summary>The player's character; its bag is the role's own.</summary>
    public sealed class LeadingRole() : Agent(0)
    {
    }

    /// <summary>What the cook knows: the cooking level and the learned recipes.</summary>
    public sealed class CookingRecordComponent : AgentComponent
    {
        public int CookingLevel { get; set; } = 1;

        public HashSet<int> Unlocked { get; } = new();

        public HashSet<int> CraftUnlocked { get; } = new();

        public bool IsRecipeUnlocked(int recipeId) => Unlocked.Contains(recipeId);

        public bool IsCraftRecipeUnlocked(int recipeId) => CraftUnlocked.Contains(recipeId);
    }

    /// <summary>The tags of a storage: the item categories it wants, and how many stacks it holds.</summary>
    public sealed class FurnitureTagComponent : AgentComponent
    {
        public HashSet<int> Categories { get; } = new();

        public int Capacity { get; set; } = 20;

        /// <summary>
        /// True for a food its tags want while it has room: current is the stacks it holds,
        /// maximum the stacks it takes.
        /// </summary>
        public bool TryGetPutRank(int furnitureConfigId, Config_Item food, float daysLeft, ref int current, ref int maximum)
        {
            var held = BattleLogicWorld.Instance._ItemManager.GetItemDataList(Owner.InstanceId).Count;
            if (!Categories.Contains(food.Category) || held >= Capacity)
            {
                return false;
            }

            current = held;
            maximum = Capacity;
            return true;
        }
    }
}
