using System.Globalization;
using PhoebeOverlay;

// Does the host app's part: load, log or undo each activity in order, save, then show the estimate.
var tracker = new Tracker(Path.GetFullPath(args[0]));
tracker.Load();
try
{
    foreach (var activity in args.Skip(1))
    {
        if (activity == "Undo") { tracker.Undo(); continue; }
        var parts = activity.Split('@', 2);
        tracker.Log(parts[0], DateTimeOffset.Parse(parts[1], CultureInfo.InvariantCulture));
    }
}
catch (ArgumentException ex)
{
    Console.WriteLine(ex.Message);
    return 1;
}
tracker.Save();
Console.WriteLine(tracker.Calculate());
if (tracker.StorageWarning is { } warning) Console.WriteLine(warning);
return 0;
