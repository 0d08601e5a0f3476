/*
 * Warms the JIT on a thread-pool task. It runs CookWarmUp.Run, then prepares every method declared
 * by types in the CookingHub.Core namespace, then each listed adapter and all its nested types.
 * Start returns at once and nothing awaits the task, so a failure shows only as the message passed
 * to logFileOnly. The first exception ends the rest of the warm-up.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CookingHub.Core;

namespace CookingHub.Adapters;

/// <summary>
/// JIT-compiles this mod's IL2CPP-facing code on a background thread at start, so the
/// first time a player opens the panel or a stove does not include .NET quietly
/// compiling several hundred methods.
/// </summary>
internal static class StoveWarmUp
{
    /// <summary>The code that reaches the game's own dll.</summary>
    private static readonly Type[] Adapters =
    [
        typeof(CookSession),
        typeof(GameCooking),
        typeof(BagRefresh),
        typeof(CookTicker),
        typeof(WebPage),
        typeof(PageMessages),
        typeof(StackingUnits),
        typeof(OptionalLive),
        typeof(WebIcons),
        typeof(WebKeyboard),
        typeof(GameLanguage),
        typeof(CookLog),
        typeof(Clock),
    ];

    /// <summary>
    /// Compared for equality, so types in namespaces below CookingHub.Core are not prepared.
    /// </summary>
    private const string CoreNamespace = "CookingHub.Core";

    /// <summary>
    /// DeclaredOnly stops inherited methods being prepared again for every type; private and
    /// instance methods are included.
    /// </summary>
    private const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic
        | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Starts compiling on a thread of its own. A failure is only written to the log file.
    /// </summary>
    public static void Start(Action<string> logFileOnly)
    {
        _ = Task.Run(() =>
        {
            // Not sent to the game's console: that is wherever the game's own output
            // goes, shown to whoever launches it, and this message is nothing to them.
            try
            {
                CookWarmUp.Run();
                // GetTypes lists nested types too, so the core's closures are covered without
                // PrepareNested.
                foreach (var type in typeof(CookWarmUp).Assembly.GetTypes())
                {
                    if (type.Namespace == CoreNamespace)
                    {
                        Prepare(type);
                    }
                }

                foreach (var adapter in Adapters)
                {
                    Prepare(adapter);
                    // Recurses, so closures nested inside closures are reached as well.
                    PrepareNested(adapter);
                }
            }
            catch (Exception ex)
            {
                logFileOnly("warm-up failed, the first cooking screen may take a moment longer: " + ex.Message);
            }
        });
    }

    /// <summary>
    /// JIT-compiles one type's own methods. A member of a generic type compiles only when
    /// something uses that instantiation, so there is nothing to gain from those.
    /// </summary>
    private static void Prepare(Type type)
    {
        if (type.ContainsGenericParameters)
        {
            return;
        }

        // GetMethods returns no constructors, so those compile on first use.
        foreach (var method in type.GetMethods(Declared))
        {
            // Abstract methods have no body, and generic methods need type arguments before they
            // can compile.
            if (!method.IsAbstract && !method.ContainsGenericParameters)
            {
                RuntimeHelpers.PrepareMethod(method.MethodHandle);
            }
        }
    }

    /// <summary>Nested types, such as the compiler's closures, are prepared too.</summary>
    private static void PrepareNested(Type type)
    {
        foreach (var nested in type.GetNestedTypes(Declared))
        {
            Prepare(nested);
            PrepareNested(nested);
        }
    }
}
