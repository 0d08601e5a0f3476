/*
 * Runs a sequence of bool steps a slice at a time, holding one enumerator so that each Advance
 * resumes where the last call stopped.
 */
namespace CookingHub.Core;

/// <summary>
/// Work that walks a sequence of small steps without blocking the thread, yielding after each one so
/// the caller decides when to continue.
///
/// A step that yields false hands the thread back at once. A step that yields true lets the walk go on
/// unless the caller says its slice is spent.
/// </summary>
public sealed class SlicedJob
{
    private readonly IEnumerator<bool> _steps;

    public SlicedJob(IEnumerable<bool> steps)
    {
        // The enumerator is taken once; steps only run as MoveNext is called in Advance.
        _steps = steps.GetEnumerator();
    }

    public bool IsDone { get; private set; }

    /// <summary>
    /// Run steps until the walk ends, a step asks to stop, or isSliceSpent says the slice is used up.
    /// Returns whether the walk is done.
    /// </summary>
    public bool Advance(Func<bool> isSliceSpent)
    {
        while (!IsDone)
        {
            if (!_steps.MoveNext())
            {
                // Once IsDone is set, later calls return true without touching the enumerator
                // again.
                IsDone = true;
                break;
            }

            // The slice test runs only after a step yields true, so every call runs at least one
            // step, and a step that yields false ends the call without asking.
            if (!_steps.Current || isSliceSpent())
            {
                break;
            }
        }

        return IsDone;
    }
}
