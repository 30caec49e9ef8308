/*
 * The database as migrated at start-up, the repositories over it, the JSON settings store and the
 * task list's filter rules.
 */
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.App.Infrastructure.Settings;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;
using Xunit;

namespace TaskCatcher.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own TempWorkspace and Dispose
/// deletes that folder afterwards.
/// </summary>
public class DataTests : IDisposable
{
    /// <summary>
    /// Constructing the workspace migrates a fresh database, so each test starts with the migrated
    /// schema and no rows but the seed owner.
    /// </summary>
    private readonly TempWorkspace _ws = new();
    public void Dispose() => _ws.Dispose();

    /// <summary>
    /// Sets FromDate and ToDate to the same value, giving a task that ends at `to`; with null the
    /// task has no dates at all.
    /// </summary>
    private static TaskItem Ending(string title, DateTime? to) => new() { Title = title, FromDate = to, ToDate = to };

    [Fact]
    public async Task Migration_CreatesSchemaWithSeedOwner()
    {
        // The migration alone must produce exactly one owner; no task rows exist yet.
        var owners = await new OwnerRepository(_ws.Factory).GetAllOrderedAsync();
        var seed = Assert.Single(owners);
        Assert.Equal(("自分", 1, false), (seed.Name, seed.DisplayOrder, seed.IsDeleted));
        Assert.Empty(await new TaskRepository(_ws.Factory).GetAllAsync());
    }

    [Fact]
    public async Task TaskRepository_AddsListsAndDeletes()
    {
        var repo = new TaskRepository(_ws.Factory);
        var border = new DateTime(2026, 11, 18);
        // Ends one minute before the border, so it is the only task DeleteOlderThanAsync should
        // remove.
        await repo.AddAsync(new TaskItem { Title = "old", Memo = "memo", ToDate = border.AddMinutes(-1), OwnerId = 1 });
        await repo.AddAsync(Ending("border", border));
        await repo.AddAsync(Ending("open", null));

        var stored = (await repo.GetAllAsync()).Single(t => t.Title == "old");
        Assert.Equal(("memo", 1), (stored.Memo, stored.OwnerId));

        // The border is exclusive and tasks without an end stay.
        await repo.DeleteOlderThanAsync(border);
        // Order() sorts the titles, so the check does not depend on the order the repository
        // returns rows in.
        Assert.Equal(["border", "open"], (await repo.GetAllAsync()).Select(t => t.Title).Order());

        await repo.DeleteAllAsync();
        Assert.Empty(await repo.GetAllAsync());
    }

    [Fact]
    public async Task OwnerRepository_ActiveLeavesHiddenOut_AndResetRestoresSeed()
    {
        // The owners are inserted through a context rather than the repository, so DisplayOrder
        // and IsDeleted are stored exactly as given.
        await using (var db = await _ws.Factory.CreateDbContextAsync())
        {
            db.Owners.AddRange(new Owner { Name = "B", DisplayOrder = 3 }, new Owner { Name = "A", DisplayOrder = 2 },
                new Owner { Name = "hidden", DisplayOrder = 0, IsDeleted = true });
            await db.SaveChangesAsync();
        }
        var repo = new OwnerRepository(_ws.Factory);

        // Active owners come back by DisplayOrder: seed 1, A 2, B 3; "hidden" is left out even
        // though its order 0 is the lowest.
        Assert.Equal(["自分", "A", "B"], (await repo.GetActiveOrderedAsync()).Select(o => o.Name));
        // The full list keeps the hidden owner, and its order 0 puts it first.
        Assert.Equal(["hidden", "自分", "A", "B"], (await repo.GetAllOrderedAsync()).Select(o => o.Name));

        // Reset removes every added owner, leaving only the seed again with DisplayOrder 1.
        await repo.ResetToSeedAsync();
        var seed = Assert.Single(await repo.GetAllOrderedAsync());
        Assert.Equal(("自分", 1), (seed.Name, seed.DisplayOrder));
    }

    [Fact]
    public void SettingsStore_MissingFileGivesDefaultsAndWritesThem()
    {
        var file = Path.Combine(_ws.Dir, "settings.json");
        // No settings file exists yet, so Load falls back to defaults and writes them out, which
        // the next line checks.
        var loaded = _ws.Settings.Load();

        Assert.True(File.Exists(file));
        Assert.Equal(("System", "KeyCombo", 7, true), (loaded.Theme, loaded.Hotkey.Trigger, loaded.Defaults.ToDays, loaded.IsFirstRun));
        // Load keeps the instance it returns as Current rather than a separate copy.
        Assert.Same(loaded, _ws.Settings.Current);
    }

    [Fact]
    public void SettingsStore_SavedSettingsLoadInAnotherStore_AndResetRestoresDefaults()
    {
        var file = Path.Combine(_ws.Dir, "settings.json");
        var s = AppSettings.CreateDefault();
        s.Theme = "Dark";
        s.IsFirstRun = false;
        s.Hotkey.Modifiers = ["Shift"];
        s.Defaults.FromTime = "08:30";
        _ws.Settings.Save(s);

        // A second store on the same file is asked for Current without calling Load first, and it
        // already carries the saved values.
        var other = new JsonSettingsStore(file).Current;
        Assert.Equal(("Dark", false, "08:30"), (other.Theme, other.IsFirstRun, other.Defaults.FromTime));
        Assert.Equal(["Shift"], other.Hotkey.Modifiers);

        _ws.Settings.Reset();
        Assert.Equal("System", _ws.Settings.Current.Theme);
        Assert.Equal("System", new JsonSettingsStore(file).Load().Theme);
    }

    [Fact]
    public void TaskListFilter_AppliesEachFilterAndSearchesTitleAndMemo()
    {
        var today = new DateTime(2026, 12, 18);
        var running = new TaskItem { Title = "Report", Memo = "月次", FromDate = today.AddDays(-1), ToDate = today.AddHours(23) };
        var future = new TaskItem { Title = "Plan", FromDate = today.AddDays(1), ToDate = today.AddDays(2) };
        var ended = new TaskItem { Title = "Done", FromDate = today.AddDays(-5), ToDate = today.AddDays(-1) };
        var open = new TaskItem { Title = "Open" };

        // The third and fourth arguments are two filter switches: "future" fails with the third
        // on, "ended" fails with the fourth on, and the dateless "open" task fails with either one
        // on.
        Assert.True(TaskListFilter.Matches(running, today, true, true, null));
        Assert.False(TaskListFilter.Matches(future, today, true, false, null));
        Assert.False(TaskListFilter.Matches(ended, today, false, true, null));
        Assert.False(TaskListFilter.Matches(open, today, true, false, ""));
        Assert.False(TaskListFilter.Matches(open, today, false, true, ""));
        // A whitespace-only search matches everything, and " report " still finds "Report", so the
        // search text is trimmed and case is ignored.
        Assert.True(TaskListFilter.Matches(open, today, false, false, " "));
        Assert.True(TaskListFilter.Matches(running, today, false, false, " report "));
        // The search also looks at the memo, not just the title.
        Assert.True(TaskListFilter.Matches(running, today, false, false, "月次"));
        Assert.False(TaskListFilter.Matches(future, today, false, false, "report"));
    }

    [Fact]
    public void TaskListFilter_ClassifiesByEndDate()
    {
        var today = new DateTime(2026, 12, 18);
        // Only the end date decides: none gives None, 23:59 the day before gives Overdue, any time
        // on the same calendar day gives Today, and the next day gives Upcoming.
        Assert.Equal(DueStatus.None, TaskListFilter.Classify(null, today));
        Assert.Equal(DueStatus.Overdue, TaskListFilter.Classify(today.AddMinutes(-1), today));
        Assert.Equal(DueStatus.Today, TaskListFilter.Classify(today.AddHours(23), today));
        Assert.Equal(DueStatus.Upcoming, TaskListFilter.Classify(today.AddDays(1), today));
    }
}
