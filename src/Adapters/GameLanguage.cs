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
}
