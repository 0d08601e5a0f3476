/*
 * Keeps the game's SettingManager and its native pointer in two static fields.
 */
using GameCore.HotUpdate;

namespace CookingHub.Adapters;

/// <summary>
/// Asks the game which language it is set to.
/// </summary>
internal static class GameLanguage
{
    private static nint _settingsPointer;
    private static SettingManager _settings = null!;

    /// <summary>Whether the game is set to Chinese; false while its settings do not exist yet.</summary>
    public static bool IsChinese()
    {
        // The singleton is read again only when the object behind it changed.
        nint pointer = GameSingleton.Pointer<SettingManager>();
        if (pointer != _settingsPointer)
        {
            _settingsPointer = pointer;
            _settings = GameSingleton.Existing<SettingManager>();
        }

        return _settings?.IsChinese == true;
    }
}
