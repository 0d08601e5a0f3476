/*
 * Runs once per frame from the ticker and ties the web page, the game and the per-stove queue
 * together. Update first drains page commands, then runs the dish sweep and the queue on their own
 * timers, then refreshes. A refresh happens on every open or close of the cooking screen, at the
 * read pace while it stays open, and every five seconds while it is shut. It reads the kitchen,
 * updates the last-cooked record and the start window, and sends the overlay only if the
 * fingerprint and JSON delta show a change. Every batch of game moves runs inside BagRefresh.Hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CookingHub.Core;
using ExiledToolkit;

namespace CookingHub.Adapters;

/// <summary>The plugin's standing reaction: push the cooking screen as it changes, cook whatever the page asks for, keep the dishes moving.</summary>
internal sealed class CookSession(ICookGame game, IDishGame dishes, IKitchenWatch watch, WebPage page, Action<string> log)
{
    /// <summary>
    /// Interval between refreshes while the cooking screen is shut. Open-screen reads go by _pace
    /// instead.
    /// </summary>
    private const float ClosedRefreshSeconds = 5f;
    /// <summary>
    /// How long after a start is asked the overlay keeps showing the start token, and reads stay
    /// quick.
    /// </summary>
    private const float StartWindowSeconds = 4f;
    private const float DishSweepSeconds = 2f;
    private const float QueueSeconds = 1f;
    private readonly WebKeyboard _keyboard = new();
    private bool _isShowingUnlearned;
    /// <summary>
    /// Defaults until UseSettings brings the page's choices.
    /// </summary>
    private bool _isSpoilingFirst = true;
    private bool _isShowingOdds = true;
    private bool _isPuttingDishesAway;
    private LastCooked _last = LastCooked.None;
    /// <summary>
    /// Fingerprint of the overlay last sent. Null forces the next send; zero stands for the
    /// no-stove overlay.
    /// </summary>
    private ulong? _shownPrint;
    private readonly OverlayDelta _delta = new();
    private readonly ReadPace _pace = new();
    private Cookbook? _sentCatalog;
    private float _nextRefreshAt;
    private bool _wasCookingScreenOpen;
    private bool _wasStoveRead;
    private bool _wasHotPot;
    private Cookbook? _book;
    /// <summary>
    /// Raised on every start asked, so the page can tell each start from the one before.
    /// </summary>
    private int _startToken;
    /// <summary>
    /// Zero while no start window is open; otherwise the clock time at which the window ends.
    /// </summary>
    private float _startUntil;
    private long? _startStoveId;
    private IReadOnlyList<int> _startIds = Array.Empty<int>();
    private CookQueue _queue = CookQueue.Empty;
    private float _nextQueueAt;
    /// <summary>
    /// Stoves seen idle at the previous queue check. A stove only counts as returned when it is
    /// idle at two checks in a row.
    /// </summary>
    private HashSet<long> _idleBefore = new();
    /// <summary>
    /// Last waiting message told for each stove, so the same wait is not toasted every second.
    /// </summary>
    private readonly Dictionary<long, string> _toldWaiting = new();
    private float _nextDishSweepAt;
    /// <summary>
    /// Dishes already reported as staying. Entries are never removed here, so each such dish is
    /// told once per session.
    /// </summary>
    private readonly HashSet<long> _toldStays = new();
    private readonly DishRetry _dishRetry = new();

    /// <summary>Whether the game's language is Chinese.</summary>
    private static bool IsChinese => GameLanguage.IsChinese();

    /// <summary>Takes the page's user settings, and makes the next refresh send the overlay again.</summary>
    public void UseSettings(bool isSpoilingFirst, bool isShowingOdds, bool isPuttingDishesAway, bool isShowingUnlearned)
    {
        _isSpoilingFirst = isSpoilingFirst;
        _isShowingOdds = isShowingOdds;
        _isShowingUnlearned = isShowingUnlearned;
        _isPuttingDishesAway = isPuttingDishesAway;
        ForgetSent();
    }

    /// <summary>Called once a frame. Everything game-facing is wrapped so nothing it throws escapes into the engine's update loop.</summary>
    public void Update()
    {
        var now = Clock.Now;
        page.KeepInstalled(now);

        // Every page command queued since the last frame is handled before the timers and the
        // refresh run.
        while (PageMessages.TryTake(out var command))
        {
            HandleSafely(command);
        }

        watch.AdvanceCatalog();

        if (_isPuttingDishesAway && now >= _nextDishSweepAt)
        {
            PutDishesAway(now);
        }

        if (!_queue.IsEmpty && now >= _nextQueueAt)
        {
            CookQueued(now);
        }

        // A flip always refreshes at once and resets the pace. After that, an open screen goes by
        // the pace and a shut one by the five-second timer.
        if (HasCookingScreenFlipped())
        {
            _pace.Forget();
            Refresh(now);
        }
        else if (_wasCookingScreenOpen)
        {
            RefreshOpenWhenDue(now);
        }
        else if (now >= _nextRefreshAt)
        {
            Refresh(now);
        }
    }

    /// <summary>Reads the open screen whenever the read pace says it is due.</summary>
    private void RefreshOpenWhenDue(float now)
    {
        if (!_pace.IsTick(now))
        {
            return;
        }

        // A bag refresh seen by the hook tells the pace that something on screen changed.
        if (BagRefresh.TakeChanged())
        {
            _pace.Changed();
        }

        // Reads stay quick while a start window is open, when the last read found no stove, or
        // when the stove is a hot pot.
        var isQuick = _startUntil > 0f || !_wasStoveRead || _wasHotPot;
        if (_pace.IsDue(now, isQuick, watch.ScreenStamp()))
        {
            Refresh(now);
        }
    }

    /// <summary>Whether the cooking screen opened or closed since the last frame.</summary>
    private bool HasCookingScreenFlipped()
    {
        var isOpen = watch.IsCookingScreenOpen();
        if (isOpen == _wasCookingScreenOpen)
        {
            return false;
        }

        _wasCookingScreenOpen = isOpen;
        return true;
    }

    /// <summary>Puts away the dishes the game has finished.</summary>
    private void PutDishesAway(float now)
    {
        // The next sweep is scheduled before moving anything, so a sweep that throws still waits
        // two seconds before trying again.
        _nextDishSweepAt = now + DishSweepSeconds;

        IReadOnlyList<Stored> moved;
        using (BagRefresh.Hold())
        {
            moved = DishStore.PutAway(dishes, _dishRetry, now);
        }

        foreach (var entry in moved)
        {
            // A dish that stays is reported once, not on every sweep.
            if (entry is not Stored.Stays || _toldStays.Add(entry.Dish.InstanceId))
            {
                // The note is told whether the dish's stove still has recipes queued.
                var note = DishStore.Note(entry, _queue.For(entry.Dish.StoveId).Count > 0, IsChinese);
                log(note.Text);
                Toast(note);
            }
        }
    }

    /// <summary>Moves the queue on whenever a stove's cooking finished, so it does not wait out the next refresh.</summary>
    private void CookQueued(float now)
    {
        // The next check is scheduled first, so a failing check still runs at most once a second.
        _nextQueueAt = now + QueueSeconds;

        var idle = game.IdleStoves();
        var returned = new List<IdleStove>();
        // A stove returns only if it was idle one QueueSeconds ago as well. A stove that has only
        // just gone idle waits for the next check.
        foreach (var stove in idle)
        {
            if (_idleBefore.Contains(stove.Stove.FurnitureId))
            {
                returned.Add(stove);
            }
        }

        // The set is rebuilt from this check, so a stove that cooked in between has to be seen
        // idle twice again.
        _idleBefore.Clear();
        foreach (var stove in idle)
        {
            _idleBefore.Add(stove.Stove.FurnitureId);
        }

        if (returned.Count == 0)
        {
            return;
        }

        IReadOnlyList<QueueTurn> turns;
        using (BagRefresh.Hold())
        {
            turns = QueueCook.Run(game, returned, _queue, _isSpoilingFirst, IsChinese);
        }

        var isChanged = false;
        foreach (var turn in turns)
        {
            Take(turn, now);
            // Only turns that are not waits change what the overlay shows.
            isChanged |= turn.Step != QueueStep.Waiting;
        }

        // Shows what the turns changed at once instead of waiting for the next refresh.
        if (isChanged)
        {
            Refresh(now);
        }
    }

    /// <summary>Takes one turn: what to report about the stove it was cooking, and the moment to fire the recipes it settled on.</summary>
    private void Take(QueueTurn turn, float now)
    {
        // A waiting turn is skipped when its message matches the last one told for that stove. A
        // new message is remembered and toasted.
        if (turn.Step == QueueStep.Waiting)
        {
            if (_toldWaiting.TryGetValue(turn.StoveId, out var told) && told == turn.Message)
            {
                return;
            }

            _toldWaiting[turn.StoveId] = turn.Message;
        }
        else
        {
            _toldWaiting.Remove(turn.StoveId);
            // A stove that took a real turn is dropped from the idle set, so the next check cannot
            // treat it as returned again at once.
            _idleBefore.Remove(turn.StoveId);
        }

        foreach (var recipeId in turn.RecipeIds)
        {
            // Each recipe the turn names leaves that stove's queue.
            _queue = _queue.Remove(turn.StoveId, recipeId);
        }

        // Only loaded turns start cooking, and only with recipes found in the last cookbook read;
        // unknown ids are skipped.
        if (turn.Step == QueueStep.Loaded && _book != null)
        {
            var recipes = turn.RecipeIds.Where(_book.Recipes.ContainsKey).Select(id => _book.Recipes[id]).ToList();
            if (recipes.Count > 0)
            {
                AskToStart(turn.StoveId, QueueCook.StartIds(_book, recipes), now);
            }
        }

        // Waiting and NotStarted turns toast as warnings, all others as successes.
        var note = new DishNote(turn.Message, turn.Step is QueueStep.Waiting or QueueStep.NotStarted);
        log($"queue {turn.StoveId}: {turn.Step} -> {turn.Message}");
        Toast(note);
    }

    /// <summary>Remembers which ingredients the page asked to have started, until the stove's screen shows the first one lit.</summary>
    private void AskToStart(long stoveId, IReadOnlyList<int> recipeIds, float now)
    {
        // Each ask gets a new token and a fresh four-second window, replacing any earlier window
        // and stove.
        _startToken++;
        _startUntil = now + StartWindowSeconds;
        _startStoveId = stoveId;
        _startIds = recipeIds;
    }

    private void Toast(DishNote note) => page.Toast(note.Text, note.IsWarning ? ToastKind.Warning : ToastKind.Success);

    /// <summary>Turns a page command into game work, catching anything it throws: the page is the player's and can say anything.</summary>
    private void HandleSafely(PageCommand command)
    {
        try
        {
            Handle(command);
        }
        catch (Exception ex)
        {
            log($"page command {command} failed: {ex}");
            page.Status(Texts.Failed.Pick(IsChinese), ToastKind.Error);
        }
    }

    private void Handle(PageCommand command)
    {
        switch (command)
        {
            case PageCommand.Ready:
                log("page script ready");
                // A ready page has lost everything it was sent, so the catalogue and the overlay
                // are both sent again on the next refresh.
                page.ForgetWords();
                _sentCatalog = null;
                ForgetSent();
                break;
            case PageCommand.NoScript:
                // Installing again is what brings the page back when it restarts without the plugin: its script is gone then.
                page.Install();
                break;
            case PageCommand.Note note:
                log($"page: {note.Text}");
                break;
            case PageCommand.Focus focus:
                // The player's typing and the game's keys cannot share the game window: while a field is open, the game may not act on the same key.
                if (focus.IsTyping)
                {
                    _keyboard.Claim();
                }
                else
                {
                    _keyboard.Release();
                }
                break;
            case PageCommand.Fill fill:
                // Every game action goes through Press, which holds bag refreshes, reports the
                // outcome and refreshes at once.
                Press($"fill {fill.RecipeId}", () => CookRun.Fill(game, fill.RecipeId, _isSpoilingFirst, IsChinese, _queue));
                break;
            case PageCommand.Add add:
                Press($"add {add.ItemId}", () => CookRun.Add(game, add.ItemId, IsChinese));
                break;
            case PageCommand.Repeat:
                Press("repeat", Repeat);
                break;
            case PageCommand.TopUp:
                Press("top up", () => CookRun.TopUp(game, IsChinese));
                break;
            case PageCommand.Swap swap:
                Press($"swap {swap.ItemId}", () => CookRun.Swap(game, swap.ItemId, IsChinese));
                break;
            case PageCommand.Queue queue:
                Press($"queue {queue.RecipeId}", () => PressQueue(queue.RecipeId, true));
                break;
            case PageCommand.Unqueue unqueue:
                Press($"unqueue {unqueue.RecipeId}", () => PressQueue(unqueue.RecipeId, false));
                break;
            default:
                // An unknown command throws here, and HandleSafely turns that into a failure
                // status.
                throw new InvalidOperationException($"unhandled page command {command}");
        }
    }

    /// <summary>Queues a recipe or takes it out, and shows the queue at once: the next press may come before the next refresh gets round to it.</summary>
    private Pressed PressQueue(int recipeId, bool isAdding)
    {
        // Needs a ready read with a stove open; without one, the press is refused with the
        // no-stove text.
        if (game.Read() is not CookRead.Ready { Kitchen: { Stove: { } stove } kitchen })
        {
            return new Pressed(false, Texts.NoStove.Pick(IsChinese));
        }

        (_queue, var pressed) = _queue.Press(kitchen, stove.FurnitureId, recipeId, isAdding, _isSpoilingFirst, IsChinese);
        // Zeroing the timer lets the very next Update check the queue, as long as it is not empty.
        _nextQueueAt = 0f;
        return pressed;
    }

    /// <summary>Re-reads the kitchen and fires the same recipes again, minus what is no longer there.</summary>
    private Pressed Repeat()
    {
        var pressed = CookRun.Repeat(game, _last, _isSpoilingFirst, IsChinese, _queue);
        // After a successful repeat, the first recipe recorded for the watched stove opens a start
        // window. The status then names that recipe when the cookbook knows it.
        if (pressed.IsDone && _book != null && _last.WatchedId is { } stoveId && _last.For(stoveId) is { } firstId)
        {
            AskToStart(stoveId, new[] { firstId }, Clock.Now);
            if (_book.Recipes.TryGetValue(firstId, out var recipe))
            {
                return new Pressed(true, Texts.Starting.Say(IsChinese, recipe.Name));
            }
        }

        return pressed;
    }

    /// <summary>Lets the next update send the overlay again, even with nothing about it changed: a rebuilt page comes back empty.</summary>
    private void ForgetSent()
    {
        _shownPrint = null;
        _delta.Forget();
        _pace.Forget();
        // Zero makes the shut-screen timer due on the next frame.
        _nextRefreshAt = 0f;
    }

    private void Refresh(float now)
    {
        if (!watch.IsCookingScreenOpen())
        {
            RefreshClosed(now);
            return;
        }

        var read = game.Read();
        if (read is CookRead.NoGame)
        {
            // With no game loaded, the queue and the idle and waiting bookkeeping tied to it are
            // dropped.
            ForgetQueue();
        }

        var kitchen = (read as CookRead.Ready)?.Kitchen;
        _last = _last.See(kitchen?.Stove);
        _wasStoveRead = kitchen?.Stove != null;
        _wasHotPot = kitchen?.Stove?.IsHotPot == true;
        if (kitchen != null)
        {
            // The cookbook from the last ready read is kept, so queue turns can still look up
            // recipes when a read fails.
            _book = kitchen.Book;
        }

        // The window closes when it has run out, when no stove is read, or when the stove is
        // already cooking. It stays open only while an idle stove waits within its four seconds.
        if (kitchen?.Stove is not { IsCooking: false } || now >= _startUntil)
        {
            _startUntil = 0f;
        }

        _pace.Read(now);
        _nextRefreshAt = now + ClosedRefreshSeconds;
        SendOverlay(kitchen);
    }

    /// <summary>Refreshes while the cooking screen is shut: no kitchen is read.</summary>
    private void RefreshClosed(float now)
    {
        if (!game.IsLoaded())
        {
            ForgetQueue();
        }
        else
        {
            watch.WarmCatalog();
        }

        _last = _last.See(null);
        _startUntil = 0f;
        _nextRefreshAt = now + ClosedRefreshSeconds;
        SendOverlay(null);
    }

    /// <summary>Sends the overlay when what a kitchen shows effectively changed, and the catalogue along with it the first time that kitchen is shown.</summary>
    private void SendOverlay(Kitchen? kitchen)
    {
        string json;
        ulong print;

        if (kitchen?.Stove is { } stove)
        {
            var startToken = StartToken(stove);
            var lastId = _last.For(stove.FurnitureId);
            print = OverlayPrint.Of(kitchen, _isShowingOdds, _isSpoilingFirst, _queue, lastId, startToken, _isShowingUnlearned);
            // An unchanged fingerprint returns before any JSON is built.
            if (print == _shownPrint)
            {
                return;
            }

            // A reservation is only worked out while something is queued; otherwise it is null.
            var reservation = _queue.IsEmpty ? null : Reservation.Of(kitchen, _queue, _isSpoilingFirst, stove.SlotsByUnit);
            var extras = new StationExtras(lastId, startToken, _queue.For(stove.FurnitureId), reservation);
            json = CookView.Overlay(kitchen, stove, _isShowingOdds, extras, _isShowingUnlearned);
        }
        else
        {
            // No stove shown is a state of its own, printed as zero.
            print = 0;
            if (print == _shownPrint)
            {
                return;
            }

            json = CookView.NoOverlay();
        }

        // A null delta means the JSON matches what was last sent. The print is still recorded, so
        // the next identical print returns early.
        var delta = _delta.Next(json);
        if (delta == null)
        {
            _shownPrint = print;
            return;
        }

        // The catalogue goes out along with the first overlay of a cookbook not yet sent.
        if (kitchen != null)
        {
            SendCatalog(kitchen.Book);
        }

        // If the page refuses the overlay, neither the delta nor the print is recorded, so the
        // next refresh sends it again.
        if (!page.Cooking(delta.Json))
        {
            return;
        }

        _delta.Sent(delta);
        _shownPrint = print;
    }

    /// <summary>
    /// A token is shown only inside the window, for the stove it was asked for, and while the
    /// last-cooked record's pending recipe is one of those asked. Otherwise it is zero.
    /// </summary>
    private int StartToken(Stove stove) => _startUntil > 0f && _startStoveId == stove.FurnitureId && _last.Pending is { } pending && ContainsId(_startIds, pending)
        ? _startToken
        : 0;

    private static bool ContainsId(IReadOnlyList<int> ids, int id)
    {
        foreach (var candidate in ids)
        {
            if (candidate == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops the queue together with the idle and waiting bookkeeping kept for its stoves.
    /// </summary>
    private void ForgetQueue()
    {
        _queue = CookQueue.Empty;
        _idleBefore.Clear();
        _toldWaiting.Clear();
    }

    private void SendCatalog(Cookbook book)
    {
        // Compares by reference: the same Cookbook instance is sent once, and only counts as sent
        // after the page accepts it.
        if (ReferenceEquals(book, _sentCatalog))
        {
            return;
        }

        if (page.Catalog(CatalogView.Write(book)))
        {
            _sentCatalog = book;
        }
    }

    /// <summary>Does one user action against the game, shows what happened, and refreshes at once instead of waiting out the pause.</summary>
    private void Press(string name, Func<Pressed> press)
    {
        string message;
        try
        {
            Pressed pressed;
            using (BagRefresh.Hold())
            {
                pressed = press();
            }

            message = pressed.Message;
            log($"{name}: {(pressed.IsDone ? "done" : "refused")} -> {message}");
        }
        catch (Exception ex)
        {
            message = Texts.Failed.Pick(IsChinese);
            log($"{name} failed: {ex}");
        }

        // The status shows as an error exactly when the message equals the failure text.
        page.Status(message, message == Texts.Failed.Pick(IsChinese) ? ToastKind.Error : ToastKind.None);
        // Refreshes at once so the page shows the outcome without waiting for the pace.
        Refresh(Clock.Now);
    }
}
