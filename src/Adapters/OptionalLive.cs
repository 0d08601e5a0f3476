/*
 * Runs a setting's apply action, or, when Exiled's Toolkit is installed, hands the action and its
 * settings to LiveSettings.Watch instead. Installation is checked against the chainloader's plugin
 * list before any method that names a Toolkit type runs. The load errors an older Toolkit raises
 * are caught, and the action falls back to a single run. Failures inside that single run are
 * logged rather than thrown.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;

namespace CookingHub.Adapters;

/// <summary>
/// Reaches Exiled's Toolkit only while it is installed. Calls into it sit in methods
/// that are never inlined, so its dll is bound only when such a method runs.
/// </summary>
internal static class OptionalLive
{
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    public const string ToolkitVersion = ">=0.11.0";

    public const string MissingNote = "Exiled's Toolkit is not installed, so settings are read once at start."
        + " Install Toolkit 0.4.0 or newer to change settings in game without a restart.";

    /// <summary>
    /// Lazy, so the log source is only created the first time something is logged.
    /// </summary>
    private static readonly Lazy<ManualLogSource> Log = new(
        () => Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    /// <summary>Whether the optional Exiled's Toolkit mod is installed right now.</summary>
    public static bool IsToolkitInstalled => IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>
    /// Applies a setting now, and again whenever anyone saves it while Toolkit is installed.
    /// When it is not, or Toolkit's version is too old to notice, applies it once.
    /// </summary>
    /// <param name="entry">A setting whose change needs more than reading Value as it is used.</param>
    /// <param name="apply">What to do with the new value, for example filling a cache.</param>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply)
    {
        // The closure reads entry.Value on every run, so each run sees the value saved last.
        Watch(() => apply(entry.Value), entry);
    }

    /// <summary>
    /// Applies something once, then again whenever anyone saves one of the settings it
    /// depends on while Toolkit is installed. When it is not, or Toolkit's version is too
    /// old to notice, applies it once.
    /// </summary>
    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // The && keeps Toolkit code from being touched at all when the plugin is absent.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries))
        {
            return;
        }

        // Reached when Toolkit is absent and also when binding to it failed.
        ApplyOnce(apply);
    }

    /// <returns>false when Toolkit is installed but does not have LiveSettings yet</returns>
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception ex) when (ex is TypeLoadException or MissingMethodException
            or FileNotFoundException or FileLoadException)
        {
            // Only binding failures are caught here; anything else thrown inside
            // LiveSettings.Watch reaches the caller.
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, so settings are read once at start: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// NoInlining keeps the LiveSettings reference in its own method, so it is resolved only when
    /// this method is compiled, inside the try above.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        LiveSettings.Watch(apply, entries);
    }

    private static void ApplyOnce(Action apply)
    {
        try
        {
            apply();
        }
        catch (Exception ex)
        {
            Log.Value.LogError("could not apply a setting: " + ex);
        }
    }
}
