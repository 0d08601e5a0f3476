/*
 * Drives the example's host for the job tests: the plugin is loaded once per test run (Harmony's
 * patches and the plugin's statics are per process), and a test runs the game's frames until what it
 * waits for shows in the stand-in game, reading what the plugin sent to its page on the way.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using CookingHub.Example;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;

namespace CookingHub.Tests;

internal static class GameDriver
{
    public static readonly ExampleHost Host = ExampleHost.Start(Directory.CreateTempSubdirectory("cookinghub").FullName);

    public static DemoKitchen Ids => Host.Kitchen;

    public static ItemManager Items => BattleLogicWorld.Instance._ItemManager;

    /// <summary>Runs frames, game time going <paramref name="speed"/> times faster, until the condition holds.</summary>
    public static void RunUntil(Func<bool> done, string what, double seconds = 12, float speed = 1f)
    {
        var clock = Stopwatch.StartNew();
        var last = 0d;
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            Thread.Sleep(15);
            var now = clock.Elapsed.TotalSeconds;
            Host.Frame((float)(now - last) * speed);
            last = now;
        }
    }

    /// <summary>Runs frames for a while.</summary>
    public static void Run(double seconds)
    {
        var clock = Stopwatch.StartNew();
        RunUntil(() => clock.Elapsed.TotalSeconds >= seconds, "time to pass", seconds + 5);
    }

    /// <summary>Lays the starting food and opens the cooking screen on a stove (or closes it).</summary>
    public static void Open(long? stoveId)
    {
        RunUntil(() => !Cooking(Ids.WoodStoveId).IsCooking && !Cooking(Ids.PowerStoveId).IsCooking, "the stoves to finish", speed: 50);
        Ids.Stock();
        Host.Command(stoveId is { } id ? $"open {id}" : "close");
        // The page reloads: the plugin sends it everything again, once the kitchen can be read.
        var from = Host.WebView.ScriptCount;
        Host.Post(CookingHub.Core.PageCommand.Prefix + "ready");
        Overlay(overlay => overlay.GetProperty("show").GetBoolean() == stoveId is not null, "the overlay after opening", from);
    }

    /// <summary>Posts a page command and runs until the plugin answered it with a status.</summary>
    public static string Press(string command)
    {
        var from = Host.WebView.ScriptCount;
        Host.Command(command);
        string? status = null;
        RunUntil(() => (status = Calls("status", from).LastOrDefault()) is not null, "a status after " + command);
        return JsonSerializer.Deserialize<string>(status!)!;
    }

    public static CookingComponent Cooking(long stoveId) => BattleLogicWorld.Instance._AgentManager.GetAgent(stoveId)!.GetAgentComponent<CookingComponent>()!;

    /// <summary>Takes everything out of a stove's pot into the role's bag, as the player would.</summary>
    public static void EmptyPot(long stoveId)
    {
        foreach (var item in Items.GetItemDataList(stoveId))
        {
            Items.TryQuickMoveItem(item.InstanceId, stoveId, Ids.RoleId, false, false);
        }
    }

    /// <summary>The item ids an owner holds, a unit each.</summary>
    public static List<int> Bag(long ownerId) =>
        Items.GetItemDataList(ownerId).SelectMany(item => Enumerable.Repeat(item.ItemConfigId, item.ItemCount)).Order().ToList();

    /// <summary>The argument text of each call the plugin made to its page's function, from a script position on.</summary>
    public static List<string> Calls(string function, int from = 0) =>
        Host.WebView.ScriptsFrom(from).Select(script => Calls(script, function)).OfType<string>().ToList();

    private static string? Calls(string script, string function) =>
        Regex.Match(script, @"__slcookinghub\." + function + @"\((.*)\):window\.vuplex&&window\.vuplex\.postMessage\('slmod\|cookinghub\|noscript'\)$", RegexOptions.Singleline) is { Success: true } call
            ? call.Groups[1].Value
            : null;

    /// <summary>Runs until the overlay the plugin sent last, or a later one, satisfies the check, and gives it.</summary>
    public static JsonElement Overlay(Func<JsonElement, bool> check, string what, int? after = null)
    {
        var scripts = Host.WebView.ScriptsFrom(0);
        var from = after ?? Math.Max(0, scripts.Count - 1 - scripts.Reverse().TakeWhile(script => Calls(script, "cooking") is null).Count());
        JsonElement found = default;
        RunUntil(() => Calls("cooking", from).Select(json => JsonDocument.Parse(json).RootElement).Any(overlay => check(found = overlay)), what);
        return found;
    }
}
