/*
 * Holds the figures that Calculate reports: cooldown end, streak, clears and last reduction.
 */
namespace PhoebeOverlay;

public sealed record Estimate(DateTimeOffset? CooldownEnds, int Streak, int Clears, TimeSpan LastReduction);
