/*
 * Predicted result of a recipe: its id, plus exactness and knowledge flags. Forecasts reads them
 * from the JSON list the cooking screen holds.
 */
using System.Text.Json;

namespace CookingHub.Core;

public sealed record Forecast(int RecipeId, bool IsExact, bool IsKnown);

/// <summary>The cooking screen's forecast list.</summary>
public static class Forecasts
{
    /// <summary>
    /// Each element's RecipeId, IsExact and IsKnown; a missing flag reads false and other properties
    /// are ignored. Null or empty text gives an empty list.
    /// </summary>
    public static IReadOnlyList<Forecast> Parse(string? json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return Array.Empty<Forecast>();
        }

        using var document = JsonDocument.Parse(json);
        return document.RootElement.EnumerateArray()
            .Select(element => new Forecast(
                element.GetProperty("RecipeId").GetInt32(),
                IsSet(element, "IsExact"),
                IsSet(element, "IsKnown")))
            .ToList();
    }

    private static bool IsSet(JsonElement element, string name) =>
        element.TryGetProperty(name, out var flag) && flag.GetBoolean();
}
