/*
 * Explicit numbers rank the tiers, from Fail at 0 up to Perfect at 3.
 */
namespace CookingHub.Core;

public enum Tier
{
    Fail = 0,
    Normal = 1,
    Good = 2,
    Perfect = 3,
}
