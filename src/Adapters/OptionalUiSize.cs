/*
 * Binds the Interface section's UiScale setting and forwards each applied value to Toolkit's
 * ModUiSize.Set under this mod's name. OptionalLive.Watch decides whether Set runs once or after
 * every save. Set sends nothing while Toolkit is absent, or while the value is zero and nothing
 * has been sent yet. After one call has failed to bind, it sends nothing for the rest of the
 * session.
 */
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExiledToolkit;

namespace CookingHub.Adapters;

/// <summary>
/// The cooking screen's UiScale setting, passed to Exiled's Toolkit while it is
/// installed. Settings are read once at start otherwise; a newly installed Toolkit
/// needs a restart for values already applied.
/// </summary>
internal static class OptionalUiSize
{
    public const string Mod = "CookingHub";

    private static readonly Lazy<ManualLogSource> Log = new(
        () => Logger.CreateLogSource(typeof(OptionalUiSize).Assembly.GetName().Name ?? "UiSize"));

    /// <summary>
    /// Set once a call failed and never cleared, so every later value is ignored until a restart.
    /// </summary>
    private static bool _isUnavailable;

    /// <summary>Whether a size was sent, so zero is only sent to undo one.</summary>
    private static bool _hasSent;

    /// <summary>Binds the Interface section's UiScale setting and starts honouring it.</summary>
    public static void Bind(ConfigFile config)
    {
        OptionalLive.Watch(
            config.Bind(
                "Interface",
                "UiScale",
                0,
                new ConfigDescription(
                    "How big Cooking Hub's tabs and the recipe book are drawn on the cooking screen,"
                    + " in percent, from 75 to 200. At 0 they follow the UI size set in Exiled's Toolkit"
                    + " (its UiScale). When the cooking screen would no longer fit the window, the book is"
                    + " drawn as big as still fits.\n烹饪界面上 Cooking Hub 的页签和菜谱书的显示大小（百分比），范围 75 到 200。"
                    + "设为 0 时跟随 Exiled's Toolkit 的界面大小设置（它的 UiScale）。烹饪界面放不进窗口时，菜谱书按仍能放下的最大尺寸显示。",
                    new AcceptableValueRange<int>(0, 200))),
            apply: Set);
    }

    private static void Set(int percent)
    {
        // Not sent while the mod uses the Toolkit's UiScale, so turning the
        // setting on after that can set a size, while turning it off once stops.
        if (_isUnavailable || !OptionalLive.IsToolkitInstalled || (percent <= 0 && !_hasSent))
        {
            // Example: starting at 0, nothing is sent; saving 120 sends 120 and sets _hasSent;
            // saving 0 then sends 0, and any later zero is sent too.
            return;
        }

        try
        {
            SetWithToolkit(percent);
            // Only marked after the call returned, so a failed first call leaves zeros unsent.
            _hasSent = true;
        }
        catch (Exception ex) when (ex is TypeLoadException or MissingMethodException
            or FileNotFoundException or FileLoadException or InvalidOperationException)
        {
            // MissingMethodException and FileLoadException only surface when the method
            // is called, and nothing below touches Toolkit first, so this is the only
            // place either one can land.
            _isUnavailable = true;
            Log.Value.LogWarning("UiScale under Interface needs Exiled's Toolkit 0.11.0 or newer, so it does nothing: " + ex.Message);
        }
    }

    /// <summary>
    /// NoInlining keeps ModUiSize in its own method, so a missing or older Toolkit fails inside
    /// Set's try rather than when Set compiles.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SetWithToolkit(int percent)
    {
        ModUiSize.Set(Mod, percent);
    }
}
