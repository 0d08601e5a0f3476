namespace CookingHub.Core;

// The post-load warm-up's tallies.
public readonly record struct WarmUpResult(int BookRows, int KeptRows, int PlannedTakes,
    int Shelves, int Forecasts, bool HasCommand);
