namespace PhoebeOverlay;

// What state.json holds; Events stay in time order.
public sealed class SavedState
{
    public int Schema { get; set; } = 1;
    public Settings Settings { get; set; } = new();
    public List<Activity> Events { get; set; } = new();
}
