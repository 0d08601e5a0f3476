/*
 * Describes queued pot work: one step and its recipes per wake-up, with a message.
 */
using System.Collections.Generic;

namespace CookingHub.Core;

// One wake-up's worth of a pot's queue: which pot, which step, which recipes.
public sealed record QueueTurn(long StoveId, QueueStep Step, IReadOnlyList<int> RecipeIds, string Message);
