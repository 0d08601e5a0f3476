/*
 * Explicit numbers fix each readiness level, from Ready at 0 to Locked at 3.
 */
namespace CookingHub.Core;

public enum Readiness
{
    Ready = 0,
    MissingOne = 1,
    Short = 2,
    Locked = 3,
}
