/*
 * Outgoing shortened JSON, plus the full overlay and rows to commit once sent.
 */
namespace CookingHub.Core;

public sealed record OverlayPatch(
    string Json, string Overlay, Dictionary<int, string> Rows);
