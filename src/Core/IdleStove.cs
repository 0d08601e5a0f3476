/*
 * Pairs a stove with whether it is open and has heat.
 */
namespace CookingHub.Core;

public sealed record IdleStove(Stove Stove, bool IsOpen, bool HasHeat);
