/*
 * Predicted result of a recipe: its id, plus exactness and knowledge flags.
 */
namespace CookingHub.Core;

public sealed record Forecast(int RecipeId, bool IsExact, bool IsKnown);
