/*
 * One test a job, through Plugin.Load() and the stand-ins as the example joins them: each presses
 * what the player presses (a page message, a console command, a saved setting) and checks the
 * result in the stand-in game's bags and stoves, or in what the plugin sent to its page.
 */
using BepInEx;
using CookingHub.Core;
using CookingHub.Example;
using ExiledToolkit;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using GameCore.Scripts;
using static CookingHub.Example.DemoKitchen;

namespace CookingHub.Tests;

/// <summary>
/// Every test in the "game" collection runs one at a time, because they all drive the same static
/// GameDriver, host and bags. Tests that change a language or a setting put it back in a finally
/// block so the next test starts from the same state.
/// </summary>
[Collection("game")]
public sealed class JobTests
{
    /// <summary>
    /// The ids of the demo kitchen's stoves, chest, cabinet and role bag, read through GameDriver
    /// so every test names the same ones.
    /// </summary>
    private static DemoKitchen Ids => GameDriver.Ids;

    /// <summary>
    /// The host carries page messages through Post, console commands through Command, and keeps the
    /// log of scripts the plugin sent to the web view.
    /// </summary>
    private static ExampleHost Host => GameDriver.Host;

    [Fact]
    public void ThePageInstallsItselfAnswersReadyAndFollowsTheLanguage()
    {
        GameDriver.Open(Ids.WoodStoveId);
        // Noting the script count first lets ScriptsFrom look only at scripts sent after this
        // point, so a probe left over from an earlier test cannot satisfy the wait.
        var from = Host.WebView.ScriptCount;
        // The probe script starts with a guard on window.__slcookinghub, so finding it shows the
        // plugin asked the page whether its script is already installed.
        GameDriver.RunUntil(() => Host.WebView.ScriptsFrom(from).Any(script => script.StartsWith("window.__slcookinghub||")), "the page probe");

        // The page has no script yet, so it answers the probe; the plugin sends the embedded page.
        using var resource = new StreamReader(typeof(Plugin).Assembly.GetManifestResourceStream("CookingHub.page.js")!);
        // The whole embedded page is read as text so the wait below can require that exact script,
        // not just any script.
        var page = resource.ReadToEnd();
        // Prefix plus "noscript" is the page's answer that it has no script yet, which should make
        // the plugin send the embedded page.
        Host.Post(PageCommand.Prefix + "noscript");
        GameDriver.RunUntil(() => Host.WebView.ScriptsFrom(from).Contains(page), "the page script");

        // Once ready, the catalogue and the overlay come again, whatever was sent before.
        from = Host.WebView.ScriptCount;
        // From is moved past the page script first, so the catalogue and overlay waited for below
        // must be ones sent in reply to "ready".
        Host.Post(PageCommand.Prefix + "ready");
        // Both calls must appear after the recorded count: one catalogue call and one cooking
        // call, which carries the overlay.
        GameDriver.RunUntil(() => GameDriver.Calls("catalog", from).Count > 0 && GameDriver.Calls("cooking", from).Count > 0, "the catalogue and the overlay");
        // [^1] takes the latest catalogue, the one that answered "ready".
        Assert.Contains("Tomato and Egg", RecipeNames(GameDriver.Calls("catalog", from)[^1]));

        // The finally block switches back to English even when a wait fails, because later tests
        // assert English messages.
        try
        {
            from = Host.WebView.ScriptCount;
            Host.Command("lang zh");
            // The wait passes once a script beginning with PageWords.Script(true) is sent after
            // the language change.
            GameDriver.RunUntil(() => Host.WebView.ScriptsFrom(from).Any(script => script.StartsWith(PageWords.Script(true))), "the Chinese words");
            // The catalogue is sent again after the switch, and the wait passes once its recipe
            // names include the Chinese one.
            GameDriver.RunUntil(() => GameDriver.Calls("catalog", from).Any(json => RecipeNames(json).Contains("番茄炒蛋")), "the catalogue in Chinese");
        }
        finally
        {
            // This puts English back for the rest of the collection.
            Host.Command("lang en");
        }
    }

    [Fact]
    public void TheCookingScreenShowsTheOverlayOfItsStove()
    {
        GameDriver.Open(Ids.WoodStoveId);
        // Overlay waits for a sent overlay that matches the condition and returns it. Requiring
        // both show and the stove's name keeps an overlay left from another screen from passing.
        var overlay = GameDriver.Overlay(overlay => overlay.GetProperty("show").GetBoolean()
            && overlay.GetProperty("stove").GetProperty("name").GetString() == "Wood stove", "the wood stove's overlay");

        // The pot's spoiled tomato and egg forecast Tomato and Egg, spoiled; the stock offers fresh and a seasoning.
        Assert.Equal(3, overlay.GetProperty("stove").GetProperty("fuel").GetProperty("have").GetInt32());
        // The ids array holds only Tomato and Egg, the single recipe the pot's contents forecast.
        Assert.Equal([TomatoEgg], overlay.GetProperty("ids").EnumerateArray().Select(id => id.GetInt32()));
        // The first forecast line marks one of its parts as "rotten", which comes from the pot's
        // spoiled food.
        Assert.Contains("rotten", overlay.GetProperty("lines")[0].GetProperty("parts").EnumerateArray().Select(part => part.GetProperty("kind").GetString()));
        var nudges = overlay.GetProperty("nudges").EnumerateArray().Select(nudge => (nudge.GetProperty("kind").GetString(), nudge.GetProperty("item").GetInt32()));
        // The order is checked as well: the seasoning nudge comes before the swap for the spoiled
        // tomato.
        Assert.Equal([("season", Salt), ("swap", Tomato)], nudges);
        var tomato = overlay.GetProperty("pantry").EnumerateArray().Single(shelf => shelf.GetProperty("item").GetInt32() == Tomato);
        // The pantry shelf for tomatoes counts two.
        Assert.Equal(2, tomato.GetProperty("count").GetInt32());

        // The catalogue names each food's icon by its path in the game's web folder.
        var items = System.Text.Json.JsonDocument.Parse(GameDriver.Calls("catalog")[^1]).RootElement.GetProperty("items").EnumerateArray();
        // Icons are given as paths under the game's web folder, so the page can load them
        // directly.
        Assert.Equal("Res/item/tomato.png", items.Single(item => item.GetProperty("id").GetInt32() == Tomato).GetProperty("icon").GetString());

        // The close command leaves the cooking screen, and the plugin should then send an overlay
        // with show false.
        Host.Command("close");
        GameDriver.Overlay(overlay => !overlay.GetProperty("show").GetBoolean(), "the overlay hidden");
    }

    [Fact]
    public void LoadEmptiesThePotAndFillsItForTheRecipeSpoilingFirst()
    {
        GameDriver.Open(Ids.WoodStoveId);

        // Filling for a different recipe empties the pot first, then loads what Rice Bowl needs.
        Assert.Equal("The pot is filled for Rice Bowl.", GameDriver.Press("fill|" + RiceBowl));

        // Rice and the egg a day from spoiling; what the pot held went back to the bag.
        Assert.Equal([Rice, Egg], GameDriver.Bag(Ids.WoodStoveId));
        // The egg taken is one with under 24 hours left, which shows the spoiling-first choice at
        // work.
        Assert.Contains(GameDriver.Items.GetItemDataList(Ids.WoodStoveId), item => item.ItemConfigId == Egg && item.TimeLeft < 24);
        // The tomato the pot held is back in the role bag.
        Assert.Contains(Tomato, GameDriver.Bag(Ids.RoleId));
    }

    [Fact]
    public void LoadTakesOneUnitOffAStackAndEmptyingPutsItBack()
    {
        GameDriver.Open(Ids.WoodStoveId);

        Assert.Equal("The pot is filled for Tomato and Egg.", GameDriver.Press("fill|" + TomatoEgg));

        // One of the chest's two tomatoes went in, the other stayed; emptying the pot brings it back.
        var pot = GameDriver.Items.GetItemDataList(Ids.WoodStoveId);
        // StartTime plus TimeLeft beyond the current hour means the unit moved into the pot is not
        // spoiled. ItemCount 1 shows a single unit came off the stack.
        Assert.Contains(pot, item => item.ItemConfigId == Tomato && item.ItemCount == 1 && item.StartTime + item.TimeLeft > Furniture.GetCompressorNowHours());
        // The chest keeps one tomato, so the stack was split rather than moved whole.
        Assert.Equal([Tomato], GameDriver.Bag(Ids.ChestId).Where(item => item == Tomato));
        // Filling again for Rice Bowl empties the pot before loading, which is what brings the
        // tomato back.
        Assert.Equal("The pot is filled for Rice Bowl.", GameDriver.Press("fill|" + RiceBowl));
        // After emptying, the chest holds both tomatoes again, so the unit went back where it came
        // from.
        Assert.Equal([Tomato, Tomato], GameDriver.Bag(Ids.ChestId).Where(item => item == Tomato));
    }

    [Fact]
    public void AddPutsOneFoodInThePot()
    {
        GameDriver.Open(Ids.WoodStoveId);

        Assert.Equal("Added Salt.", GameDriver.Press("add|" + Salt));

        // Add appends the salt after what the pot already held and leaves the tomato and egg in
        // place.
        Assert.Equal([Tomato, Egg, Salt], GameDriver.Bag(Ids.WoodStoveId));
        // Exactly one salt remains across the role bag and the chest together.
        Assert.Single(GameDriver.Bag(Ids.RoleId).Concat(GameDriver.Bag(Ids.ChestId)), item => item == Salt);
    }

    [Fact]
    public void SwapTradesTheSpoiledFoodInThePotForFresh()
    {
        GameDriver.Open(Ids.WoodStoveId);

        Assert.Equal("Swapped the spoiled Tomato for fresh.", GameDriver.Press("swap|" + Tomato));

        // The current hour is read after the swap, so it is compared against the items as they now
        // stand.
        var now = GameCore.HotUpdate.Battle.Logic.Furniture.GetCompressorNowHours();
        Assert.Equal([Tomato, Egg], GameDriver.Bag(Ids.WoodStoveId));
        // Every item now in the pot has time left, so no spoiled food remains in it.
        Assert.All(GameDriver.Items.GetItemDataList(Ids.WoodStoveId), item => Assert.True(item.StartTime + item.TimeLeft > now));
        // The spoiled tomato taken out of the pot is now in the role bag, with its spoil hour
        // already past.
        Assert.Contains(GameDriver.Items.GetItemDataList(Ids.RoleId), item => item.ItemConfigId == Tomato && item.StartTime + item.TimeLeft < now);
    }

    [Fact]
    public void RepeatLoadsWhatTheStoveCookedLastAndAsksToStartIt()
    {
        GameDriver.Open(Ids.WoodStoveId);
        // Before anything has been cooked, repeat has nothing to load and says so.
        Assert.Equal("Nothing has been cooked on this stove since the game started.", GameDriver.Press("repeat"));
        Assert.Equal("The pot is filled for Tomato and Egg.", GameDriver.Press("fill|" + TomatoEgg));

        // The game's own start button; the plugin sees the stove cooking what it forecast.
        Host.Command("start");
        // The "last" value is checked to be a number before it is read, because it is not one
        // until a dish has been recorded.
        GameDriver.Overlay(overlay => overlay.GetProperty("last").ValueKind == System.Text.Json.JsonValueKind.Number
            && overlay.GetProperty("last").GetInt32() == TomatoEgg, "the last dish recorded");
        // The game runs at twenty times speed until the dish is done, so the stove is idle again
        // before repeat is pressed.
        GameDriver.RunUntil(() => !GameDriver.Cooking(Ids.WoodStoveId).IsCooking, "the dish", speed: 20);

        // With a last dish recorded, repeat loads it and also asks for it to start.
        Assert.Equal("The pot is filled for Tomato and Egg. Starting it.", GameDriver.Press("repeat"));
        Assert.Equal([Tomato, Egg], GameDriver.Bag(Ids.WoodStoveId));
        // The start is handed to the page as a token above zero in the overlay.
        GameDriver.Overlay(overlay => overlay.GetProperty("start").GetInt32() > 0, "a start token for the page");
    }

    [Fact]
    public void TopUpFillsTheFreeFuelSlotsFromStorage()
    {
        GameDriver.Open(Ids.WoodStoveId);
        // The free slots are counted from the stove itself, so the expectation holds whatever fuel
        // it starts with.
        var slots = GameDriver.Cooking(Ids.WoodStoveId).GetFuelSlots().Count;
        var free = GameDriver.Cooking(Ids.WoodStoveId).MaxFuelSlots - slots;

        // Top-up adds at most three fuel, the firewood in the role bag. With five free slots it
        // adds three; with two free slots it adds two and leaves one firewood.
        Assert.Equal($"Added {Math.Min(free, 3)} fuel.", GameDriver.Press("topup"));

        Assert.Equal(slots + Math.Min(free, 3), GameDriver.Cooking(Ids.WoodStoveId).GetFuelSlots().Count);
        // Whatever firewood did not fit stays in the role bag.
        Assert.Equal(3 - Math.Min(free, 3), GameDriver.Bag(Ids.RoleId).Count(item => item == Firewood));
    }

    [Fact]
    public void AQueuedDishCooksOnAnIdleStoveByItself()
    {
        GameDriver.Open(Ids.WoodStoveId);
        // Queuing, unqueuing and queuing again checks that unqueue really removes the dish before
        // the queue is used.
        Assert.Equal("Queued Vegetable Stew.", GameDriver.Press("queue|" + VegetableStew));
        Assert.Equal("Removed Vegetable Stew from the queue.", GameDriver.Press("unqueue|" + VegetableStew));
        Assert.Equal("Queued Vegetable Stew.", GameDriver.Press("queue|" + VegetableStew));
        // The overlay's queue must list exactly one Vegetable Stew.
        GameDriver.Overlay(overlay => overlay.GetProperty("queue").EnumerateArray().Select(id => id.GetInt32()).SequenceEqual([VegetableStew]), "the queue shown");

        // The player closes the screen and takes the pot's food out; the idle stove starts the queued dish.
        Host.Command("close");
        // Closing the screen and emptying the pot makes the stove idle with nothing in it, which
        // is the case where the plugin starts a queued dish.
        GameDriver.EmptyPot(Ids.WoodStoveId);

        GameDriver.RunUntil(() => GameDriver.Cooking(Ids.WoodStoveId).IsCooking, "the stove to start");
        // Recipes holds only the stew, so nothing else was started alongside it.
        Assert.Equal([VegetableStew], GameDriver.Cooking(Ids.WoodStoveId).Recipes);
        // The finished dish's item id is 100 above its recipe id, and it ends up as the pot's only
        // item.
        GameDriver.RunUntil(() => GameDriver.Bag(Ids.WoodStoveId).SequenceEqual([100 + VegetableStew]), "the stew", speed: 20);
        // Starting from the queue is reported with a success toast that names both the dish and
        // the stove.
        Assert.Contains(Toasts.Shown, toast => toast.Text == "Started Vegetable Stew from the queue on Wood stove." && toast.Kind == ToastKind.Success);
    }

    [Fact]
    public void AQueuedDishStartsWithoutTheRestOfItsFamily()
    {
        // Rice Bowl's ids to try name Fine Rice Bowl too; the pot holds food for one bowl.
        GameDriver.Open(Ids.WoodStoveId);
        // Only Rice Bowl is queued, yet the stove is started with a list of ids that also names
        // the Fine Rice Bowl.
        Assert.Equal("Queued Rice Bowl.", GameDriver.Press("queue|" + RiceBowl));
        Host.Command("close");
        GameDriver.EmptyPot(Ids.WoodStoveId);

        GameDriver.RunUntil(() => GameDriver.Cooking(Ids.WoodStoveId).IsCooking, "the stove to start");
        // The stove ends up cooking Rice Bowl alone, not the finer bowl that shares its family.
        Assert.Equal([RiceBowl], GameDriver.Cooking(Ids.WoodStoveId).Recipes);
    }

    [Fact]
    public void AFinishedDishIsPutAwayInTheStorageTaggedForIt()
    {
        // No stove screen is opened, so putting dishes away is tested with the plugin showing
        // nothing.
        GameDriver.Open(null);
        // A finished Rice Bowl, item id 100 plus the recipe id, is placed in the power stove for
        // the plugin to find.
        var dish = GameDriver.Items.Create(Ids.PowerStoveId, 100 + RiceBowl, 1);
        try
        {
            // The setting is switched on only after the dish exists, so the move comes from
            // applying the setting live.
            Host.Command("set General PutDishesAway true");
            // The wait passes once the dish's owner has changed to the dish cabinet.
            GameDriver.RunUntil(() => dish.OwnerId == Ids.CabinetId, "the dish in the cabinet");
            Assert.Contains(Toasts.Shown, toast => toast.Text == "Put Rice Bowl away in Dish cabinet.");
        }
        finally
        {
            // The setting is switched off again so later tests do not see their dishes moved.
            Host.Command("set General PutDishesAway false");
        }
    }

    [Fact]
    public void SettingsApplyLiveThroughTheToolkit()
    {
        GameDriver.Open(Ids.WoodStoveId);
        try
        {
            // The not-learned recipes join the book: the salad, never shown to this cook.
            Host.Command("set General ShowUnlearnedRecipes true");
            // Book rows can be bare ids, which are rows already sent, so only object rows are
            // checked for the salad and its "unlearned" flag.
            GameDriver.Overlay(overlay => overlay.GetProperty("unlearned").GetBoolean() && overlay.GetProperty("book").EnumerateArray()
                .Any(row => row.ValueKind == System.Text.Json.JsonValueKind.Object && row.GetProperty("id").GetInt32() == CabbageSalad
                    && row.GetProperty("unlearned").GetBoolean()), "the not-learned salad in the book");
            Host.Command("set Interface UiScale 120");
            // The toolkit's ModUiSize holds the plugin's scale right after the command, with no
            // wait needed.
            Assert.Equal(120, ModUiSize.Of("CookingHub"));
        }
        finally
        {
            Host.Command("set General ShowUnlearnedRecipes false");
            // Setting UiScale back to 0 restores the value the other tests run with.
            Host.Command("set Interface UiScale 0");
        }
    }

    [Fact]
    public void LogToFileWritesWhatThePluginDoes()
    {
        // The log file sits in the BepInEx root folder under a fixed name.
        var file = Path.Combine(Paths.BepInExRootPath, "cooking-hub.log");
        GameDriver.Open(Ids.WoodStoveId);
        try
        {
            Host.Command("set Diagnostics LogToFile true");
            // Adding rice is the action whose log line is checked below. It runs only while
            // logging to file is on.
            GameDriver.Press("add|" + Rice);
        }
        finally
        {
            // Logging is switched off even when the press throws. The file is read afterwards, so
            // it holds what was written while logging was on.
            Host.Command("set Diagnostics LogToFile false");
        }

        // Each log line ends with the command, the word done, and the message shown to the player.
        Assert.Contains(File.ReadLines(file), line => line.EndsWith($"add {Rice}: done -> Added Rice."));
    }

    [Fact]
    public void TheSearchBoxTakesTheKeyboardAndGivesItBack()
    {
        // The test does not open a stove. It only checks the game's web UI layer and ImeGuard.
        var layer = ReduxUISystem.Instance.GetWebUILayer();
        Host.Command("focus|1");
        // Focus on the search box must enable both keyboard input on the web layer and ImeGuard.
        GameDriver.RunUntil(() => layer.IsKeyboardEnabled && ImeGuard.IsEnabled, "the keyboard claimed");
        Host.Command("focus|0");
        // Losing focus must switch both off again, or the game would keep losing its keys.
        GameDriver.RunUntil(() => !layer.IsKeyboardEnabled && !ImeGuard.IsEnabled, "the keyboard given back");
    }

    /// <summary>
    /// This reads the names of the catalogue's recipes in their order, keeping null for a recipe
    /// without a name.
    /// </summary>
    private static List<string?> RecipeNames(string catalog) =>
        System.Text.Json.JsonDocument.Parse(catalog).RootElement.GetProperty("recipes").EnumerateArray().Select(recipe => recipe.GetProperty("name").GetString()).ToList();
}
