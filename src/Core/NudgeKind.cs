/*
 * Two nudge kinds with fixed numbers, Season at 0 and Swap at 1.
 */
namespace CookingHub.Core;

public enum NudgeKind
{
    Season = 0,
    Swap = 1,
}
