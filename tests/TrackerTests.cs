/*
 * Checks Tracker's logging, undo, estimate and storage behaviour against state.json files that
 * each test creates afresh. Every test builds its own tracker through NewTracker and logs events
 * at offsets from one fixed instant. It then asserts on State, Calculate, Save, Load and
 * StorageWarning.
 */
using Xunit;

namespace PhoebeOverlay.Tests;

public sealed class TrackerTests
{
    static readonly DateTimeOffset T = new(2026, 12, 14, 10, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Each call makes a new temporary folder, so no two trackers share a state file.
    /// </summary>
    static string NewFolder() => Directory.CreateTempSubdirectory().FullName;
    static Tracker NewTracker() => new(Path.Combine(NewFolder(), "state.json"));

    [Fact]
    public void LogRefusesUnknownKindsAndKeepsTimeOrder()
    {
        var tracker = NewTracker();
        // Unknown kinds such as "Win" are refused with ArgumentException, which the example host
        // catches and prints.
        Assert.Throws<ArgumentException>(() => tracker.Log("Win", T));
        tracker.Log("Defeat", T);
        // The next assertion expects this Clear to be stored at T, the Defeat's time, rather than
        // five minutes earlier, which keeps Events in time order.
        tracker.Log("Clear", T.AddMinutes(-5));
        Assert.Equal(new Activity("Clear", T), tracker.State.Events[^1]);
    }

    [Fact]
    public void UndoRemovesTheLastEntry()
    {
        var tracker = NewTracker();
        // Undo on an empty log returns false instead of throwing.
        Assert.False(tracker.Undo());
        tracker.Log("Defeat", T);
        tracker.Log("Clear", T);
        Assert.True(tracker.Undo());
        Assert.Equal("Defeat", Assert.Single(tracker.State.Events).Kind);
    }

    [Fact]
    public void CalculateCutsTheCooldownByAFifthOfWhatIsLeft()
    {
        var tracker = NewTracker();
        tracker.Log("Clear", T.AddMinutes(-1));
        Assert.Equal(new Estimate(null, 1, 1, TimeSpan.Zero), tracker.Calculate());
        tracker.Log("Defeat", T);
        // A Defeat starts a one-hour cooldown and resets the streak to zero.
        Assert.Equal(new Estimate(T.AddHours(1), 0, 1, TimeSpan.Zero), tracker.Calculate());
        tracker.Log("Clear", T.AddMinutes(10));
        // At T+10 the cooldown has 50 minutes left, and a fifth of that is 10 minutes, so the end
        // moves from T+60 to T+50.
        Assert.Equal(new Estimate(T.AddMinutes(50), 1, 2, TimeSpan.FromMinutes(10)), tracker.Calculate());
        tracker.Log("Clear", T.AddMinutes(55));
        // At T+55 the cooldown already ended at T+50, so nothing is cut and LastReduction is zero,
        // while the streak and clear count still grow.
        Assert.Equal(new Estimate(T.AddMinutes(50), 2, 3, TimeSpan.Zero), tracker.Calculate());
    }

    [Fact]
    public void SaveThenLoadGivesBackTheEventsWithTheDefaultLayout()
    {
        var tracker = NewTracker();
        tracker.Log("Defeat", T);
        tracker.Log("Clear", T.AddMinutes(10));
        Assert.True(tracker.Save());
        var loaded = new Tracker(tracker.FilePath);
        loaded.Load();
        Assert.Null(loaded.StorageWarning);
        Assert.Equal(tracker.State.Events, loaded.State.Events);
        // Layout itself, not only CurrentLayout, is expected to come back as the default.
        Assert.Equal("Compact", loaded.State.Settings.Layout);
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("""{"Schema":2,"Settings":{},"Events":[]}""")]
    [InlineData("""{"Schema":1,"Settings":{},"Events":[{"Kind":"Win","At":"2026-12-14T10:00:00Z"}]}""")]
    [InlineData("""{"Schema":1,"Settings":{},"Events":[{"Kind":"Clear","At":"2026-12-14T11:00:00Z"},{"Kind":"Clear","At":"2026-12-14T10:00:00Z"}]}""")]
    [InlineData("""{"Schema":1,"Settings":{"Layout":"Huge"},"Events":[]}""")]
    public void LoadOfAnUnreadableFileWarnsAndSaveLeavesItAsItWas(string json)
    {
        var tracker = NewTracker();
        File.WriteAllText(tracker.FilePath, json);
        tracker.Load();
        // Bad JSON, a newer Schema, an unknown kind, events out of order and an unknown layout all
        // get the same warning.
        Assert.StartsWith("Saved data could not be read", tracker.StorageWarning);
        Assert.Empty(tracker.State.Events);
        // Save then returns false, so the unreadable file stays byte for byte as written instead
        // of being replaced by an empty log.
        Assert.False(tracker.Save());
        Assert.Equal(json, File.ReadAllText(tracker.FilePath));
    }

    [Fact]
    public void SaveThatCannotWriteWarns()
    {
        var taken = Path.Combine(NewFolder(), "taken");
        File.WriteAllText(taken, "");
        // This path places state.json under an existing file, so the write cannot succeed.
        var tracker = new Tracker(Path.Combine(taken, "state.json"));
        Assert.False(tracker.Save());
        Assert.StartsWith("Changes are active", tracker.StorageWarning);
    }
}
