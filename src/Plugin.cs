/*
 * Plugin entry point: reads the settings, builds the log, the game adapter and the cooking
 * session, then wires live setting watches, applies the Harmony patches and adds the ticker
 * component. The log is built first because every later part receives its Write method as a
 * delegate.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using CookingHub.Adapters;

namespace CookingHub;

[BepInPlugin(Guid, "Cooking Hub", Version)]
[BepInDependency(OptionalLive.ToolkitGuid, OptionalLive.ToolkitVersion)]
[BepInDependency(StackingGuid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed class Plugin : BasePlugin
{
    // GUID and version are declared once; the attribute and the log line
    // derive from them.
    private const string Guid = "com.dev.survivallog.cookinghub";
    private const string Version = "0.9.1";
    /// <summary>
    /// Named only in a soft dependency, so that plugin loads first when installed, and this one
    /// still loads without it.
    /// </summary>
    private const string StackingGuid = "com.dev.survivallog.stacking";
    public override void Load()
    {
        OptionalUiSize.Bind(Config);
        // Each entry's value is read again whenever the watch further down fires, so a change made
        // while the game runs reaches the session without a restart.
        var isSpoilingFirst = Config.Bind("General", "FillSpoilingFirst", true,
            "When true, Load and Repeat last fill the pot with the food closest "
            + "to spoiling first. When false, they use the freshest food first.\n"
            + "设为 true 时，「放入」和「重做上一道」会优先使用快变质的食材。"
            + "设为 false 时，优先使用最新鲜的食材。");
        var isShowingOdds = Config.Bind("General", "ShowOdds", true,
            "When true, the game's cooking screen shows the chance of each "
            + "quality under every dish it forecasts, with the reasons and what "
            + "would raise it.\n"
            + "设为 true 时，游戏的烹饪界面会在每道预测菜品下方显示各品质的概"
            + "率、原因，以及怎样提高。");
        var isPuttingDishesAway = Config.Bind("General", "PutDishesAway", false,
            "When true, a finished dish is moved out of the stove into the home "
            + "storage whose tags want it, the way Storage Hub puts items away. "
            + "A dish no storage is tagged for, or that a storage already "
            + "holding it has no room for, stays in the stove.\n"
            + "设为 true 时，做好的菜会从灶具移到标签需要它的家中储物里，方式与 "
            + "Storage Hub 收纳物品相同。没有储物标签收它，或已有这道菜的储物放"
            + "不下时，菜会留在灶具里。");
        var isShowingUnlearned = Config.Bind("General", "ShowUnlearnedRecipes", false,
            "When true, the cooking screen gets a Not learned tab listing the "
            + "recipes this stove can cook that the recipe book does not show "
            + "yet, with the food you have for each. When false, only the "
            + "recipes the game shows are listed.\n"
            + "设为 true 时，烹饪界面会多一个「未学会」标签页，列出这个灶具能做"
            + "、但菜谱里还没显示的菜，以及你有的食材。设为 false 时，只列出游"
            + "戏显示的菜谱。");
        var logToFile = Config.Bind("Diagnostics", "LogToFile", false,
            new ConfigDescription(
                "When true, what Cooking Hub does is also written to "
                + "BepInEx\\cooking-hub.log, which is kept between game "
                + "starts. Turn it on when reporting a problem.\n"
                + "设为 true 时，Cooking Hub 的操作也会写入 BepInEx\\"
                + "cooking-hub.log，该文件在重启游戏后保留。报告问题时再打开。",
                null, "ModManager.Advanced"));
        // One log instance serves the whole plugin; the parts below get its Write, or
        // WriteFileOnly, as a delegate rather than the log itself.
        var log = new CookLog(Log, Path.Combine(Paths.BepInExRootPath, "cooking-hub.log"));
        var harmony = new Harmony(Guid);
        var game = new GameCooking(log.Write);
        // The same game adapter fills the first three constructor parameters, and the web page
        // writes through the same log.
        var session = new CookSession(game, game, game, new WebPage(log.Write), log.Write);
        // Set up before the first Write below; the callback only sets IsFileOn from this entry's
        // value.
        OptionalLive.Watch(logToFile, isOn => log.IsFileOn = isOn);
        log.Write($"===== Cooking Hub {Version} started");
        // Both patch sets share one Harmony instance whose ID is the plugin GUID; BagRefresh also
        // gets the adapter's check for an open cooking screen.
        PageMessages.Apply(harmony, log.Write);
        BagRefresh.Apply(harmony, game.IsCookingScreenOpen, log.Write);
        // A change to any one of the four entries pushes all four current values to the session
        // together and logs them.
        OptionalLive.Watch(() =>
        {
            session.UseSettings(isSpoilingFirst.Value, isShowingOdds.Value, isPuttingDishesAway.Value, isShowingUnlearned.Value);
            log.Write($"spoiling first {isSpoilingFirst.Value}, odds {isShowingOdds.Value}, "
                + $"put dishes away {isPuttingDishesAway.Value}, unlearned {isShowingUnlearned.Value}");
        }, isSpoilingFirst, isShowingOdds, isPuttingDishesAway, isShowingUnlearned);
        // Set before AddComponent so these static fields already hold values when the component is
        // created.
        CookTicker.Session = session;
        CookTicker.Log = log.Write;
        AddComponent<CookTicker>();
        // Warm-up messages go only to the file.
        StoveWarmUp.Start(log.WriteFileOnly);
    }
}
