/*
 * Stand-in for the game's core (GameCore.HotUpdate): its singletons, the player's language and the
 * config tables that the host fills with content. Row fields keep the game's spelling, as the
 * plugin reads them.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace GameCore.HotUpdate
{
    /// <summary>A game singleton: reading Instance creates one when there is none yet.</summary>
    public class BaseSingleton<T> : Il2CppObjectBase
        where T : BaseSingleton<T>, new()
    {
        private static T? _instance;

        public static T Instance => _instance ??= new T();

        public static bool IsInstanceCreated => _instance is not null;
    }

    /// <summary>The player's settings: the game's language.</summary>
    public sealed class SettingManager : BaseSingleton<SettingManager>
    {
        /// <summary>"en" or "zh"; the host switches it.</summary>
        public string Language { get; set; } = "en";

        public bool IsChinese => Language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The game's content tables, and its texts in each language.</summary>
    public sealed class ConfigManager : BaseSingleton<ConfigManager>
    {
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item> _Config_Item_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_FurnitureCook> _Config_FurnitureCook_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_CookingRecipe> _Config_CookingRecipe_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_FoodType> _Config_FoodType_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_CookingLv> _Config_CookingLv_Dict = new();
        public Il2CppSystem.Collections.Generic.Dictionary<int, Config_Furniture> _Config_Furniture_Dict = new();

        /// <summary>Global settings by name.</summary>
        public Dictionary<string, Config_GlobalSetting> GlobalSettings { get; } = new();

        /// <summary>Texts by key: English and Chinese.</summary>
        public Dictionary<string, (string En, string Zh)> Texts { get; } = new();

        public Config_GlobalSetting? TryGet_Config_GlobalSetting(string name) =>
            GlobalSettings.TryGetValue(name, out var setting) ? setting : null;

        /// <summary>A text in the player's language; an unknown key gives the key back.</summary>
        public string GetLocalTxt(string key) =>
            Texts.TryGetValue(key, out var text) ? (SettingManager.Instance.IsChinese ? text.Zh : text.En) : key;
    }

    public sealed class Config_Item
    {
        public int ID;
        public int Category;
        public int SubCategory;
        public bool CanCook;
        public int CutProductId;
        /// <summary>Days the item keeps; 0 never spoils.</summary>
        public int Life;
        public string? ItemName;
        public string? ItemName_Local;
        public string? WebIcon;
        public string? Icon;
        public float ValueDisplay1, ValueDisplay2, ValueDisplay3, ValueDisplay4, ValueDisplay5;
        public int StackLimit = 99;
        public bool Burnable;
    }

    public sealed class Config_FurnitureCook
    {
        public int ID;
        public int CookType;
        public int CookMode;
        public int MaxFoodCount;
        public int QualityBonus;
        public float SpeedRate = 1f;
        public int HotPotCookTime;
        public Il2CppSystem.Collections.Generic.List<int>? AllowedRecipes;
        public Il2CppSystem.Collections.Generic.List<int>? InitialFuel;
        public int FuelSlotCount;
    }

    public sealed class Config_CookingRecipe
    {
        public int ID;
        public string? RecipeName;
        public string? RecipeName_Local;
        public int FailItemID, NormalItemID, GoodItemID, PerfectItemID;
        public Il2CppSystem.Collections.Generic.List<int> SpecificItems = new();
        public Il2CppSystem.Collections.Generic.List<int> TagCombo = new();
        public int Tier;
        public Il2CppSystem.Collections.Generic.List<int> QualityMap = new();
        public int craft_level;
        public int show_level;
        /// <summary>Seconds of game time at speed 1.</summary>
        public int CookTime;
    }

    public sealed class Config_FoodType
    {
        public int ID;
        public string? Name;
        public string? Name_Local;
        public string? IT_Icon;
    }

    public sealed class Config_CookingLv
    {
        public int Lv;
        public int QualityFloor;
    }

    public sealed class Config_Furniture
    {
        public int ID;
        public string? Name;
    }

    public sealed class Config_GlobalSetting
    {
        public int Params1;
        public float Params2;
    }
}

namespace GameCore.Scripts
{
    /// <summary>Keeps the game's hotkeys off the keyboard while a text field has it.</summary>
    public static class ImeGuard
    {
        public static bool IsEnabled { get; private set; }

        public static void SetEnabled(bool enabled) => IsEnabled = enabled;
    }
}

namespace GameCore.HotUpdate.Codex
{
    /// <summary>Which recipes the codex shows as one dish.</summary>
    public static class DishCodexGrouping
    {
        /// <summary>Recipe id to the id that represents its group; the host fills it.</summary>
        public static Dictionary<int, int> Groups { get; } = new();

        public static int Representative(int recipeId) => Groups.TryGetValue(recipeId, out var representative) ? representative : recipeId;
    }

    /// <summary>The codex: what the recipes make.</summary>
    public sealed class CodexManager : Il2CppObjectBase
    {
        public bool IsCookingOutput(int itemId)
        {
            foreach (var recipe in ConfigManager.Instance._Config_CookingRecipe_Dict.Values)
            {
                if (recipe.FailItemID == itemId || recipe.NormalItemID == itemId || recipe.GoodItemID == itemId || recipe.PerfectItemID == itemId)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
