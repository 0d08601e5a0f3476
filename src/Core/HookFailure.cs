/*
 * Tells the log lines that say a Harmony hook could not be put on from every other line.
 */
namespace CookingHub.Core;

/// <summary>The lines written when a hook could not be put on; those go to the log as errors.</summary>
public static class HookFailure
{
    /// <summary>What every such line starts with.</summary>
    private const string Start = "could not hook";

    /// <summary>Whether the line says a hook could not be put on.</summary>
    public static bool Is(string message) => message.StartsWith(Start, StringComparison.Ordinal);
}
