namespace PhoebeOverlay;

public sealed class Settings
{
    // A file saved before a layout was chosen has none; the default is then in effect.
    public string? Layout { get; set; }
    public string CurrentLayout => Layout ?? "Compact";
    public bool Valid() => Layout is null or "Compact" or "Full";
}
