/*
 * Explicit numbers fix each part kind, from Fresh at 0 to Stove at 4.
 */
namespace CookingHub.Core;

public enum PartKind
{
    Fresh = 0,
    Rotten = 1,
    Seasoning = 2,
    Exact = 3,
    Stove = 4,
}
