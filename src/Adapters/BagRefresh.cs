/*
 * Collapses the cooking screen's bag refreshes into one per batch of food moves. A Harmony prefix
 * on the screen's refresh action records every refresh as a change. While any Hold is open, the
 * prefix also skips the original call and notes that a refresh was wanted. Disposing the last
 * Batch then sends that one refresh. TakeChanged tells the session's read pace whether the bag
 * changed since it last asked. Apply must run first: until it hooks, holds never block the game's
 * own refreshes and TakeChanged always says changed.
 */
using System;
using GameCore.HotUpdate.ReduxUI;
using HarmonyLib;

namespace CookingHub.Adapters;

/// <summary>Makes several food moves at once ask the cooking screen to refresh its bag once.</summary>
internal static class BagRefresh
{
    /// <summary>Whether the hook is on. Until it is, assume a move changed the bag.</summary>
    private static bool _isHooked;

    /// <summary>
    /// Set by the prefix on every refresh and cleared by TakeChanged, so it means changed since the
    /// last time anyone asked.
    /// </summary>
    private static bool _isChanged;

    /// <summary>
    /// Count of open holds. Nested holds each add one, and only the outermost Release may send the
    /// refresh.
    /// </summary>
    private static int _depth;

    /// <summary>
    /// Whether a refresh was held back or asked for during the current holds. Release sends one
    /// only if this is set.
    /// </summary>
    private static bool _isAsked;

    private static Func<bool> _isScreenOpen = () => true;

    private static Action<string> _log = _ => { };

    /// <summary>Puts the hook on. If it fails, the bag is just refreshed on every move as before.</summary>
    public static void Apply(Harmony harmony, Func<bool> isScreenOpen, Action<string> log)
    {
        _isScreenOpen = isScreenOpen;
        _log = log;

        try
        {
            harmony.Patch(
                AccessTools.Method(typeof(Ac_Cooking_RefreshBag), nameof(Ac_Cooking_RefreshBag.SendAction)),
                prefix: new HarmonyMethod(typeof(BagRefresh), nameof(HoldWhileBatched)));
            _isHooked = true;
        }
        catch (Exception ex)
        {
            log($"could not hook the cooking screen's bag refresh, each food move refreshes it on its own: {ex.Message}");
        }
    }

    /// <summary>Whether the bag changed since the question was last asked; every move changes it until the hook is on.</summary>
    public static bool TakeChanged()
    {
        if (!_isHooked)
        {
            return true;
        }

        var isChanged = _isChanged;
        _isChanged = false;
        return isChanged;
    }

    /// <summary>Asks the screen to reread the bag, unless <see cref="Hold" /> is still up and will ask once when it ends.</summary>
    public static void Ask()
    {
        if (!_isScreenOpen())
        {
            return;
        }

        if (_isHooked && _depth > 0)
        {
            _isAsked = true;
            return;
        }

        Ac_Cooking_RefreshBag.SendAction();
    }

    /// <summary>Holds back the screen's bag refresh while making several food moves, and asks once when the last of them is done.</summary>
    public static Batch Hold()
    {
        _depth++;
        return default;
    }

    /// <summary>The hooked <c>RefreshBag.SendAction</c>: always remembers the change, and says no while a <see cref="Hold" /> is still up.</summary>
    private static bool HoldWhileBatched()
    {
        _isChanged = true;

        if (_depth == 0)
        {
            return true;
        }

        _isAsked = true;
        // A Harmony prefix that returns false skips the original refresh, so nothing reaches the
        // screen until Release.
        return false;
    }

    /// <summary>Ends a hold and, once none are left, asks the screen to reread the bag if something was asked for meanwhile.</summary>
    private static void Release()
    {
        // A Release with no hold open is ignored, an inner one only decrements, and the outermost
        // one does nothing if no refresh was asked. Two nested holds with one move each go 2→1 and
        // return, then 1→0 and send a single refresh.
        if (_depth == 0 || --_depth > 0 || !_isAsked)
        {
            return;
        }

        _isAsked = false;

        try
        {
            if (_isScreenOpen())
            {
                Ac_Cooking_RefreshBag.SendAction();
            }
        }
        catch (Exception ex)
        {
            _log($"bag refresh after a batch failed: {ex.Message}");
        }
    }

    /// <summary>Ends one <see cref="Hold" />.</summary>
    public readonly struct Batch : IDisposable
    {
        public void Dispose() => Release();
    }
}
