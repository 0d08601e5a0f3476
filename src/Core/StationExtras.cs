/*
 * Carries station state that the renderer holds into CookView.Overlay.
 */
using System.Collections.Generic;

namespace CookingHub.Core;

// What the renderer holds beyond the kitchen and the stove: the last dish,
// the start, the queue and the reservation behind it.
public sealed record StationExtras(
    int? Last,
    int Start,
    IReadOnlyList<int> Queue,
    Reservation? Reserved = null)
{
    /// <summary>
    /// No last dish, start zero, an empty queue and no reservation: the default Overlay uses when
    /// extras are omitted.
    /// </summary>
    public static readonly StationExtras None = new(null, 0, Array.Empty<int>());
}
