/*
 * Holds one logged event: its kind and the moment it happened.
 */
namespace PhoebeOverlay;

public sealed record Activity(string Kind, DateTimeOffset At);
