/*
 * Reads a game singleton only once it exists, so reading never creates one. Existing returns the
 * managed Instance or null. Pointer reads the native address straight from the class's static
 * _Instance field through IL2CPP, and falls back to the managed Instance when that field could not
 * be found. The field handle is looked up once per singleton type and cached.
 */
using GameCore.HotUpdate;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Fields;

namespace CookingHub.Adapters;

/// <summary>
/// The game's singletons ask for a fresh one when being read before their start-up. We
/// only ever read a live one, so reading the field it already has is the same singleton
/// without creating one nothing will ever start.
/// </summary>
internal static partial class GameSingleton
{
    /// <summary>The live singleton, without creating one that is not there yet.</summary>
    public static T Existing<T>()
        where T : BaseSingleton<T>, new()
    {
        // Returns null despite the non-nullable return type, so callers chain with ?. as
        // WebKeyboard and WebPage do.
        return IsCreated<T>() ? BaseSingleton<T>.Instance : null!;
    }

    /// <summary>
    /// The object the singleton's field holds, or a null pointer when there is none yet.
    /// </summary>
    public static unsafe IntPtr Pointer<T>()
        where T : BaseSingleton<T>, new()
    {
        var field = InstanceField<T>.Field;
        if (field == IntPtr.Zero)
        {
            return BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance.Pointer : IntPtr.Zero;
        }

        IntPtr pointer;
        // Copies the static field's value into the local, so no Instance getter runs.
        IL2CPP.il2cpp_field_static_get_value(field, &pointer);
        return pointer;
    }

    // One type per singleton class, so it caches that class's own
    // "_Instance" field rather than the value inherited from its base.
    private static class InstanceField<T>
        where T : BaseSingleton<T>, new()
    {
        /// <summary>
        /// Initialised once per T, the first time Pointer&lt;T&gt; reads it.
        /// </summary>
        public static readonly IntPtr Field = Init();

        private static IntPtr Init()
        {
            try
            {
                return IL2CPP.GetIl2CppField(Il2CppClassPointerStore<BaseSingleton<T>>.NativeClassPtr, "_Instance");
            }
            catch (Exception)
            {
                // Any lookup failure becomes IntPtr.Zero, which sends Pointer down the managed
                // fallback.
                return IntPtr.Zero;
            }
        }
    }
}
