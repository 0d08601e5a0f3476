/*
 * The host's part around the plugin: what BepInEx does at start (the Toolkit marked installed, the
 * loader's folders and the game's shipped web folder, the plugin created and loaded) and what the
 * game does every frame (the page's messages handed to the web view, the world's clock, every
 * component's Update). It also answers the player's console commands and prints the statuses the
 * plugin shows on its page.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;
using Vuplex.WebView.Internal;

namespace CookingHub.Example;

/// <summary>The loader and the game around one loaded plugin; there is one per process.</summary>
public sealed partial class ExampleHost
{
    private const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    private static readonly object Gate = new();
    private static ExampleHost? _started;
    private readonly ConcurrentQueue<string> _messages = new();
    private int _readScripts;

    private ExampleHost(string root)
    {
        // As BepInEx: the Toolkit is installed, the folders are set, the plugin loads.
        IL2CPPChainloader.Instance.Plugins[ToolkitGuid] = new PluginInfo(ToolkitGuid, "0.11.0");
        Paths.BepInExRootPath = Directory.CreateDirectory(Path.Combine(root, "BepInEx")).FullName;
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Plugin = new Plugin();
        Plugin.Load();

        // As the game: its settings and UI start, and the save is loaded.
        _ = SettingManager.Instance;
        _ = ReduxUISystem.Instance.GetWebUILayer();
        Kitchen = DemoKitchen.Fill();
    }

    public Plugin Plugin { get; }

    public DemoKitchen Kitchen { get; }

    /// <summary>The game's web view, whose scripts a browser runs.</summary>
    public BaseWebView WebView => (BaseWebView)ReduxUISystem.Instance.GetWebUILayer().canvasWebViewPrefab!.WebView;

    /// <summary>Loads the plugin the first time; later calls get the same host.</summary>
    public static ExampleHost Start(string root)
    {
        lock (Gate)
        {
            return _started ??= new ExampleHost(root);
        }
    }

    /// <summary>A message the page posted; it reaches the web view on the next frame.</summary>
    public void Post(string message) => _messages.Enqueue(message);

    /// <summary>One frame of the game.</summary>
    public void Frame(float seconds)
    {
        while (_messages.TryDequeue(out var message))
        {
            WebView.HandleMessageEmitted(message);
        }

        BattleLogicWorld.Instance.Tick(seconds);
        Frames.Run();
        PrintStatuses();
    }

    /// <summary>Does one console command and says what came of it.</summary>
    public string Command(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var ui = ReduxUISystem.Instance;
        switch (words)
        {
            case ["open", var id] when long.TryParse(id, out var stoveId) && Stove(stoveId) is not null:
                ui.OpenCooking(stoveId);
                return $"the cooking screen is open on {Name(stoveId)}";
            case ["open", ..]:
                return $"no stove by that id; the stoves are {Kitchen.WoodStoveId} and {Kitchen.PowerStoveId}";
            case ["close"]:
                ui.CloseCooking();
                return "the cooking screen is closed";
            case ["start"]:
                Post(ReduxUISystem.StartMessage);
                return "pressed the game's start button";
            case ["bags"]:
                return Bags();
            case ["set", var section, var key, var value]:
                if (Plugin.Config[section, key] is not { } entry)
                {
                    return $"no setting {section}.{key}";
                }

                entry.SetSerializedValue(value);
                return $"{section}.{key} = {entry.BoxedValue}";
            case ["lang", "en" or "zh"]:
                SettingManager.Instance.Language = words[1];
                return $"the game's language is {words[1]}";
            case []:
                return "";
            default:
                Post(CookingHub.Core.PageCommand.Prefix + line.Trim());
                return $"posted {line.Trim()}";
        }
    }

    /// <summary>Every bag, and every stove's pot and fuel.</summary>
    public string Bags()
    {
        var world = BattleLogicWorld.Instance;
        var text = new StringBuilder();
        foreach (var agent in world._AgentManager.All)
        {
            text.Append($"{agent.InstanceId} {Name(agent.InstanceId)}");
            if (agent.GetAgentComponent<CookingComponent>() is { } cooking)
            {
                text.Append(cooking.IsCooking ? $" (cooking {string.Join(", ", cooking.Recipes.Select(RecipeName))})" : " (idle)");
                if (cooking.MaxFuelSlots > 0)
                {
                    text.Append($" fuel {cooking.GetFuelSlots().Count}/{cooking.MaxFuelSlots}");
                }
            }

            text.AppendLine(":");
            foreach (var item in world._ItemManager.GetItemDataList(agent.InstanceId))
            {
                var hoursLeft = item.StartTime + item.TimeLeft - world._GameTimeManager.Hours;
                var life = ConfigManager.Instance._Config_Item_Dict[item.ItemConfigId].Life > 0 ? $", {hoursLeft:0.#} h left" : "";
                text.AppendLine($"    {ItemName(item.ItemConfigId)} x{item.ItemCount} (#{item.InstanceId}{life})");
            }
        }

        return text.ToString().TrimEnd();
    }

    private static CookingComponent? Stove(long id) => BattleLogicWorld.Instance._AgentManager.GetAgent(id)?.GetAgentComponent<CookingComponent>();

    private static string Name(long agentId) => BattleLogicWorld.Instance._AgentManager.GetAgent(agentId) switch
    {
        LeadingRole => "Bag",
        { AgentConfigId: var configId } => ConfigManager.Instance.GetLocalTxt($"furniture_{configId}"),
        _ => $"#{agentId}",
    };

    private static string ItemName(int itemId) => ConfigManager.Instance.GetLocalTxt($"item_{itemId}");

    private static string RecipeName(int recipeId) => ConfigManager.Instance.GetLocalTxt($"recipe_{recipeId}");

    /// <summary>Prints each status the plugin put on its page since the last frame.</summary>
    private void PrintStatuses()
    {
        var scripts = WebView.ScriptsFrom(_readScripts);
        _readScripts += scripts.Count;
        foreach (var script in scripts)
        {
            if (StatusCall().Match(script) is { Success: true } status)
            {
                Console.WriteLine("[status] " + JsonSerializer.Deserialize<string>(status.Groups[1].Value));
            }
        }
    }

    [GeneratedRegex(@"__slcookinghub\.status\((""(?:[^""\\]|\\.)*"")\)")]
    private static partial Regex StatusCall();
}
