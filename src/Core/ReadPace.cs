/*
 * Throttles kitchen reads using reads owed after a game action, a stamp compared between calls,
 * and a fallback timer. The caller asks IsTick, then IsDue, and calls Read after reading so both
 * timers restart. Forget clears all of it for a new save.
 */
namespace CookingHub.Core;

/// <summary>
/// When the panel reads the kitchen. A read snapshots every container's contents, so running one
/// every frame that anything changed is too costly. The panel reads on its own, and only for a
/// moment at a time.
/// </summary>
public sealed class ReadPace
{
    /// <summary>How far apart an open panel's reads may follow one another.</summary>
    public const float TickSeconds = 0.5f;

    /// <summary>How long the last read stands in for one the game has not signalled.</summary>
    public const float FallbackSeconds = 2f;

    /// <summary>Hurried reads to run after a game action, because its last ones have not landed yet.</summary>
    private const int ReadsPerChange = 2;

    private float _nextTickAt;
    private float _fallbackAt;
    private int _owed;
    private ulong? _stamp;

    /// <summary>The game's stove line was spoken to. Read again now, and once more as it settles.</summary>
    public void Changed()
    {
        // Resets the count rather than adding to it, so two actions close together still owe only
        // two reads.
        _owed = ReadsPerChange;
    }

    /// <summary>
    /// Whether another read may fall inside the throttle.
    /// </summary>
    public bool IsTick(float now)
    {
        return now >= _nextTickAt;
    }

    /// <summary>
    /// Whether to read again: when a game action is still owed reads, when the caller is hurried,
    /// when the stamp has changed since the last call, or when the fallback time has passed.
    /// </summary>
    public bool IsDue(float now, bool isHurried, ulong stamp)
    {
        // After Forget the stamp is null and never equals a passed stamp, so the first call always
        // counts as a change.
        var hasChanged = _stamp != stamp;

        // Every call, due or not, pushes the next tick half a second ahead, so IsTick paces the
        // calls themselves.
        _nextTickAt = now + TickSeconds;
        _stamp = stamp;

        if (_owed > 0)
        {
            // Owed reads are used up one per call even when the stamp has also changed. With two
            // owed, the next two calls return true whatever else holds.
            _owed--;
            return true;
        }

        return isHurried || hasChanged || now >= _fallbackAt;
    }

    /// <summary>A read was made: the next tick and the fallback both start over from now.</summary>
    public void Read(float now)
    {
        _nextTickAt = now + TickSeconds;
        _fallbackAt = now + FallbackSeconds;
    }

    /// <summary>Nothing has been read yet in this save, so the next read is due at once.</summary>
    public void Forget()
    {
        // Zero times make the next IsTick true and the fallback already due.
        _nextTickAt = 0f;
        _fallbackAt = 0f;
        _stamp = null;
    }
}
