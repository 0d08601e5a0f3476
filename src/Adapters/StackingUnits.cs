/*
 * Finds Stacking's MoveOne by reflection on first use and calls it through a typed delegate, so
 * the mod keeps working when Stacking is absent.
 */
using System.Reflection;

namespace CookingHub.Adapters;

/// <summary>
/// Stacking's unit moves, read by reflection so this mod keeps building and loading
/// without it.
/// </summary>
internal static class StackingUnits
{
    /// <summary>
    /// Lazy runs Find once and keeps its result, null included, so an assembly loaded afterwards is
    /// never seen.
    /// </summary>
    private static readonly Lazy<Func<long, long, long, bool?>?> Mover = new(Find);

    /// <summary>Whether Stacking's unit moves were found.</summary>
    public static bool IsPresent => Mover.Value is not null;

    /// <summary>
    /// Moves one unit through Stacking. Returns false when the move failed, and null
    /// without Stacking present.
    /// </summary>
    public static bool? MoveOne(long itemId, long fromOwnerId, long toOwnerId)
    {
        return Mover.Value?.Invoke(itemId, fromOwnerId, toOwnerId);
    }

    private static Func<long, long, long, bool?>? Find()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.GetType("Stacking.UnitMoves", false)
                    ?.GetMethod(
                        "MoveOne",
                        BindingFlags.Static | BindingFlags.Public,
                        null,
                        [typeof(long), typeof(long), typeof(long)],
                        null) is { ReturnType: var type } method
                && type == typeof(bool?))
            {
                // The first loaded assembly with a public static MoveOne(long, long, long)
                // returning bool? wins; other overloads or return types are skipped.
                return (Func<long, long, long, bool?>)Delegate.CreateDelegate(typeof(Func<long, long, long, bool?>), method);
            }
        }

        return null;
    }
}
