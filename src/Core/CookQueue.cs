/*
 * Holds each stove's queue of recipe ids as an immutable value: Add, Remove and Press never change
 * the current queue, but return a new one, or the same instance when nothing changes. Press is the
 * entry point. It runs its checks in a fixed order, and the first failure returns the unchanged
 * queue with a refusal message; otherwise it calls Add or Remove. Both of those go through With,
 * which rebuilds the stove map and drops any stove whose list ends up empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace CookingHub.Core;

/// <summary>
/// The cook queue of every stove: each one holds the recipes it was asked to cook, in
/// order. The head of a stove's list is the dish it is cooking, and the rest wait behind
/// it.
/// </summary>
public sealed record CookQueue(IReadOnlyDictionary<long, IReadOnlyList<int>> ByStove)
{
	/// <summary>The queue a kitchen starts with: nothing lined up at any stove.</summary>
	public static readonly CookQueue Empty = new(new Dictionary<long, IReadOnlyList<int>>());

	/// <summary>Most dishes one stove will queue.</summary>
	public const int Limit = 20;

	/// <summary>The recipes queued at a stove, cooking head first; none means the stove is idle.</summary>
	public IReadOnlyList<int> For(long stoveId) =>
		ByStove.TryGetValue(stoveId, out IReadOnlyList<int>? ids) ? ids : new List<int>();

	/// <summary>Whether a stove has taken the most dishes it will queue.</summary>
	public bool IsFull(long stoveId) => For(stoveId).Count >= Limit;

	/// <summary>True when no stove has anything queued.</summary>
	public bool IsEmpty => ByStove.Values.All(ids => ids.Count == 0);

	/// <summary>Appends a recipe to the back of a stove's queue, so it is cooked after the rest.</summary>
	public CookQueue Add(long stoveId, int recipeId) =>
		IsFull(stoveId) ? this : With(stoveId, For(stoveId).Append(recipeId).ToList());

	/// <summary>Takes a recipe out of a stove's queue, wherever it stands there.</summary>
	public CookQueue Remove(long stoveId, int recipeId)
	{
		IReadOnlyList<int> queued = For(stoveId);
		// IndexOf finds only the first match, so when a recipe is queued twice, one press takes
		// out one copy; for example, removing 3 from [3, 7, 3] gives [7, 3].
		int index = queued.ToList().IndexOf(recipeId);
		// Filtering by position rather than by value keeps the later duplicates in place.
		return index < 0 ? this : With(stoveId, queued.Where((_, i) => i != index).ToList());
	}

	/// <summary>Lines a recipe up at a stove, or takes it out of the stove's queue.</summary>
	public (CookQueue Queue, Pressed Pressed) Press(Kitchen kitchen, long stoveId, int recipeId, bool isAdding,
		bool isSpoilingFirst, bool isChinese)
	{
		// An unknown recipe is turned away even when removing, because every message below needs
		// the recipe's name.
		if (!kitchen.Book.Recipes.TryGetValue(recipeId, out Recipe recipe)) return (this, new Pressed(false, Texts.NoRecipe.Pick(isChinese)));
		// The full-queue, stove, ingredient and set-aside checks apply only to adding, so removing
		// needs nothing but a known recipe.
		if (isAdding && IsFull(stoveId)) return (this, new Pressed(false, Texts.QueueFull.Pick(isChinese)));
		if (isAdding && kitchen.Stove is { } stove && !stove.Takes(recipeId)) return (this, new Pressed(false, Texts.StoveRefuses.Say(isChinese, recipe.Name)));
		if (isAdding && CookRun.Plan(kitchen, recipe, isSpoilingFirst) is null) return (this, new Pressed(false, Texts.NotEnough.Say(isChinese, recipe.Name)));
		// what the dishes already queued need is set aside first, so a dish is never lined up that the rest of the queue already eats away
		if (isAdding && !Reservation.Of(kitchen, this, isSpoilingFirst, kitchen.Stove?.SlotsByUnit ?? false).Covers(recipe)) return (this, new Pressed(false, Texts.SetAside.Say(isChinese, recipe.Name)));
		// Removal is reached only after the recipe lookup, since all the earlier guards are
		// skipped when not adding.
		if (!isAdding) return (Remove(stoveId, recipeId), new Pressed(true, Texts.Unqueued.Say(isChinese, recipe.Name)));
		return (Add(stoveId, recipeId), new Pressed(true, Texts.Queued.Say(isChinese, recipe.Name)));
	}

	private CookQueue With(long stoveId, IReadOnlyList<int> ids)
	{
		var bins = ByStove.ToDictionary(pair => pair.Key, pair => pair.Value);
		// Dropping emptied stoves means ByStove never holds an empty list, and For falls back to a
		// fresh empty list for them.
		if (ids.Count == 0) bins.Remove(stoveId);
		else bins[stoveId] = ids;
		return new CookQueue(bins);
	}
}

/// <summary>What one finished run took out of the cooking stock, so the pot can put back what it used.</summary>
public readonly record struct Take(long InstanceId, long OwnerId, int ItemId, int Count, int Units, bool IsByUse = false);

/// <summary>Whether a stove press was lined up, and the line it says about it.</summary>
public readonly record struct Pressed(bool IsDone, string Message);
