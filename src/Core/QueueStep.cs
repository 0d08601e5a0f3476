/*
 * Explicit numbers fix each queue step, from Started at 0 to Waiting at 3.
 */
namespace CookingHub.Core;

public enum QueueStep
{
    Started = 0,
    Loaded = 1,
    NotStarted = 2,
    Waiting = 3,
}
