/*
 * Tells whether a game singleton exists, from its pointer, so asking never creates one.
 */
using GameCore.HotUpdate;

namespace CookingHub.Adapters;

internal static partial class GameSingleton
{
    /// <summary>Whether the singleton exists: its field holds an object.</summary>
    public static bool IsCreated<T>()
        where T : BaseSingleton<T>, new()
    {
        return Pointer<T>() != IntPtr.Zero;
    }
}
