/*
 * Counts seconds on a Stopwatch started the first time the class is used, so interval timing never
 * jumps with the wall clock.
 */
using System.Diagnostics;

namespace CookingHub.Adapters;

/// <summary>Seconds since the plugin loaded, on a clock that never goes back when the system time is wrong.</summary>
internal static class Clock
{
    private static readonly Stopwatch Watch = Stopwatch.StartNew();

    /// <summary>Now, in seconds.</summary>
    public static float Now => (float)Watch.Elapsed.TotalSeconds;
}
