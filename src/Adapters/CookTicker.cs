/*
 * Hosts the session on a Unity component. Each frame, its Update calls the static Session and
 * catches anything it throws. Each distinct exception type and message is logged once, up to
 * twenty in all, with one closing line when that limit is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CookingHub.Adapters;

/// <summary>The game object whose <c>Update</c> drives the session: the plugin's only handle on the game's frame.</summary>
public sealed class CookTicker(IntPtr pointer) : MonoBehaviour(pointer)
{
    /// <summary>
    /// Set from outside; until it is, Update does nothing.
    /// </summary>
    internal static CookSession? Session;
    internal static Action<string> Log = _ => { };

    /// <summary>How many distinct updates' failures get reported: the same failure next frame adds a line a frame without adding information.</summary>
    private const int MaxReportedFailures = 20;

    private static readonly HashSet<string> ReportedFailures = new();

    private void Update()
    {
        try
        {
            Session?.Update();
        }
        catch (Exception ex)
        {
            // Exceptions in a MonoBehaviour message escape up into the engine's update loop, and reporting every occurrence floods the log at the game's frame rate.
            ReportFailure(ex);
        }
    }

    /// <summary>Reports each distinct failure once, up to a fixed number of distinct failures.</summary>
    private static void ReportFailure(Exception ex)
    {
        // Failures count as distinct by type name and message. Once twenty are recorded, nothing
        // more is added or logged.
        if (ReportedFailures.Count >= MaxReportedFailures || !ReportedFailures.Add($"{ex.GetType().FullName}: {ex.Message}"))
        {
            return;
        }

        Log("update failed (each distinct failure reported once): " + ex);
        // The limit notice is written once, right when the twentieth distinct failure is recorded.
        if (ReportedFailures.Count == MaxReportedFailures)
        {
            Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
        }
    }
}
