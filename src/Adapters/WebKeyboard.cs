/*
 * Claim saves the web UI layer's keyboard state and turns the keyboard and ImeGuard on; Release
 * puts the saved state back and clears it.
 */
using GameCore.HotUpdate.ReduxUI;
using GameCore.Scripts;

namespace CookingHub.Adapters;

/// <summary>
/// Takes the shared web view's keyboard for the panel: off, typing goes to the game and
/// its hotkeys, on, keys go to the page's fields. The keyboard goes back as the game had
/// it when the panel releases it.
/// </summary>
internal sealed class WebKeyboard
{
    /// <summary>
    /// Null means not claimed; ??= keeps the first saved state across repeated Claims.
    /// </summary>
    private bool? _wasEnabled;

    /// <summary>Whether this mod holds the keyboard.</summary>
    public bool IsClaimed => _wasEnabled is not null;

    /// <summary>Turns the keyboard on, remembering how the game had it.</summary>
    public void Claim()
    {
        // Without the singleton or its layer nothing is claimed, so IsClaimed stays false.
        if (GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer() is not { } layer)
        {
            return;
        }

        _wasEnabled ??= layer.IsKeyboardEnabled;
        layer.SetKeyboardEnabled(true);
        ImeGuard.SetEnabled(true);
    }

    /// <summary>Gives the keyboard back as the game had it, when the panel is not using it.</summary>
    public void Release()
    {
        if (_wasEnabled is not { } wasEnabled)
        {
            return;
        }

        // Cleared first, so the claim ends even when the layer is gone.
        _wasEnabled = null;
        GameSingleton.Existing<ReduxUISystem>()?.GetWebUILayer()?.SetKeyboardEnabled(wasEnabled);
        ImeGuard.SetEnabled(false);
    }
}
