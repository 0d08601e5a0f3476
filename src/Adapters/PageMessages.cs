/*
 * Filters every message the game's web view emits through a Harmony prefix on
 * BaseWebView.HandleMessageEmitted. Messages PageCommand recognises as ours are parsed, queued and
 * withheld from the game. All others, and any message whose handling throws, go on to the original
 * handler. The mod drains the queue with TryTake, and Apply must run first or nothing is ever
 * queued.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using CookingHub.Core;
using HarmonyLib;
using Vuplex.WebView.Internal;

namespace CookingHub.Adapters;

/// <summary>
/// Vuplex's messages arrive here before the game handles them, so the page talks to us
/// through them: ours are queued and kept from the game, all others pass on.
/// </summary>
internal static class PageMessages
{
    /// <summary>
    /// Concurrent, so enqueueing in the prefix and draining through TryTake need no lock; it has no
    /// bound and grows until drained.
    /// </summary>
    private static readonly ConcurrentQueue<PageCommand> Queue = new();

    /// <summary>Where problems with hooking the page are reported, once at start.</summary>
    private static Action<string> _log = static _ => { };

    /// <summary>Whether reading a message failing has been reported already.</summary>
    private static int _hasReportedFailure;

    /// <summary>
    /// Hooks the web view's incoming messages. A failure to hook is reported and leaves
    /// the rest of the mod working.
    /// </summary>
    /// <param name="log">Where problems are reported; called at most once per kind of problem.</param>
    public static void Apply(Harmony harmony, Action<string> log)
    {
        // Stored before patching, so the prefix can report a failure as soon as it runs.
        _log = log;
        try
        {
            // A prefix that returns false makes Harmony skip the original method, which is how our
            // messages are kept from the game.
            harmony.Patch(
                AccessTools.Method(typeof(BaseWebView), nameof(BaseWebView.HandleMessageEmitted)),
                prefix: new HarmonyMethod(typeof(PageMessages), nameof(TakeOurs)));
            log("listening for panel messages");
        }
        catch (Exception ex)
        {
            // Nothing drains the queue without this hook, so every panel message waits
            // forever; say so once instead of letting the buttons fail one by one.
            log("could not hook panel messages, the HUD button and panel buttons will do"
                + " nothing (the hotkey still opens the panel): " + ex.Message);
        }
    }

    /// <summary>The oldest page command not taken yet, or false.</summary>
    public static bool TryTake([NotNullWhen(true)] out PageCommand? command)
    {
        return Queue.TryDequeue(out command);
    }

    // Every message the game's web view emits passes through here, so nothing in here
    // may throw into the game.
    private static bool TakeOurs(string serializedMessage)
    {
        try
        {
            if (!PageCommand.IsOurs(serializedMessage))
            {
                return true;
            }

            // What is ours but not understood is ours alone, so the game never sees it.
            var command = PageCommand.Parse(serializedMessage);
            if (command is not null)
            {
                Queue.Enqueue(command);
            }

            return false;
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
            // Passing the message on keeps the game's own handling working when ours fails.
            return true;
        }
    }

    // Runs for every message, so a failure that repeats is reported once.
    private static void ReportOnce(Exception ex)
    {
        // Exchange returns the old value, so only the first failure, on any thread, sees 0 and
        // logs.
        if (Interlocked.Exchange(ref _hasReportedFailure, 1) == 0)
        {
            _log("reading a web UI message failed, it was passed on to the game (reported once): " + ex);
        }
    }
}
