/*
 * Keeps a time-ordered log of Clear and Defeat activities in a JSON file and replays it into a
 * cooldown estimate. Load validates the whole file. On any failure it leaves the default state in
 * place and sets a warning that makes Save refuse to write. Log and Undo change only the end of
 * the list. Calculate walks the list from the start.
 */
using System.IO;
using System.Text.Json;

namespace PhoebeOverlay;

public sealed class Tracker
{
    public SavedState State { get; private set; } = new();
    public string? StorageWarning { get; private set; }
    public string FilePath { get; }
    public Tracker(string filePath) { FilePath = filePath; }
    public void Load()
    {
        if (!File.Exists(FilePath)) return;
        try
        {
            // Files over 10 MB are treated as unreadable without being parsed.
            if (new FileInfo(FilePath).Length > 10_000_000) throw new InvalidDataException();
            var saved = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(FilePath));
            // Events must be known kinds in non-decreasing time order and at least an hour before
            // the maximum date, so AddHours(1) in Calculate cannot overflow.
            if (saved is null || saved.Schema != 1 ||
                saved.Settings is null || !saved.Settings.Valid() ||
                saved.Events is null ||
                saved.Events.Any(x => x is null || x.Kind is not ("Clear" or "Defeat") || x.At > DateTimeOffset.MaxValue.AddHours(-1)) ||
                saved.Events.Zip(saved.Events.Skip(1)).Any(pair => pair.First.At > pair.Second.At))
                throw new InvalidDataException();
            saved.Settings.Layout = saved.Settings.CurrentLayout;
            State = saved;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidDataException)
        {
            // State stays the empty default, so the unreadable file is never replaced by Save.
            StorageWarning = "Saved data could not be read. Close the app and check state.json before logging new activity.";
        }
    }
    public bool Save()
    {
        // Only the load warning blocks writing, so a failed save can still be retried later.
        if (StorageWarning?.StartsWith("Saved data") == true) return false;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(State));
            // The file is replaced only after the full text is in the temporary file.
            File.Move(tmp, FilePath, true);
            StorageWarning = null;
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StorageWarning = "Changes are active, but could not be saved. Check access to the local data folder.";
            return false;
        }
    }
    public void Log(string kind, DateTimeOffset at)
    {
        if (kind is not ("Clear" or "Defeat")) throw new ArgumentException("Unknown activity", nameof(kind));
        // An earlier time is raised to the last event's time, which keeps the order that Load
        // checks.
        if (State.Events.Count > 0 && at < State.Events[^1].At) at = State.Events[^1].At;
        State.Events.Add(new Activity(kind, at));
    }
    public bool Undo()
    {
        if (State.Events.Count == 0) return false;
        State.Events.RemoveAt(State.Events.Count - 1);
        return true;
    }
    public Estimate Calculate()
    {
        DateTimeOffset? cooldownEnds = null;
        int streak = 0, cleared = 0;
        TimeSpan reduction = TimeSpan.Zero;
        foreach (var e in State.Events)
        {
            if (e.Kind is "Defeat")
            {
                cooldownEnds = e.At.AddHours(1); streak = 0; reduction = TimeSpan.Zero;
            }
            else
            {
                streak++; cleared++; reduction = TimeSpan.Zero;
                if (cooldownEnds is { } ends)
                {
                    // For example, a Defeat at 10:00 ends at 11:00. A Clear at 10:30 leaves 1800
                    // s, so 360 s come off and the cooldown ends at 10:54.
                    var remainingSeconds = Math.Max(0, (ends - e.At).TotalSeconds);
                    reduction = TimeSpan.FromSeconds(remainingSeconds * 0.2);
                    if (remainingSeconds > 0) cooldownEnds = ends.Subtract(reduction);
                }
            }
        }
        // Reduction comes from the final event only and is zero after a Defeat.
        return new Estimate(cooldownEnds, streak, cleared, reduction);
    }
}
