/*
 * Test helpers: a temporary folder holding the program's database, migrated through the same
 * factory registration App uses, and its settings file; doubles for the services that need a
 * window or a network.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using TaskCatcher.App.Infrastructure.Settings;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.Tests;

public sealed class TempWorkspace : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a new folder with a unique name under the prefix, so parallel
    /// test classes never share a database.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("taskcatcher-").FullName;
    public IDbContextFactory<AppDbContext> Factory { get; }
    public JsonSettingsStore Settings { get; }

    public TempWorkspace()
    {
        var services = new ServiceCollection();
        // The connection string is built from Dir, which the property initializer has already set
        // before the constructor body runs.
        services.AddDbContextFactory<AppDbContext>(
            o => o.UseSqlite($"Data Source={Path.Combine(Dir, "tasks.db")}"), ServiceLifetime.Singleton);
        Factory = services.BuildServiceProvider().GetRequiredService<IDbContextFactory<AppDbContext>>();
        // Migrate applies all migrations, creating the schema and the seed owner before any test
        // runs.
        using (var db = Factory.CreateDbContext()) db.Database.Migrate();
        // The settings file is not created here; the first Load writes it.
        Settings = new JsonSettingsStore(Path.Combine(Dir, "settings.json"));
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep tasks.db open, which would make the recursive delete
        // below fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(Dir, true);
    }
}

public class NotificationDouble : INotificationService
{
    public List<string> Infos { get; } = [];
    public List<string> Errors { get; } = [];
    public void Info(string message) => Infos.Add(message);
    public void Error(string message) => Errors.Add(message);
}

public class DialogDouble : IDialogService
{
    public List<string> Shown { get; } = [];
    /// <summary>
    /// Always answers false, so any confirmation a view model asks for is declined.
    /// </summary>
    public bool Confirm(string message, string title) => false;
    public void Show(string message, string title) => Shown.Add(message);
}

public class GoogleDouble : ICalendarSyncService
{
    public bool Fail { get; set; }
    public List<(string Title, DateTime Start, DateTime End, bool IsAllDay)> Events { get; } = [];
    public List<(string Title, DateTime? Due)> Tasks { get; } = [];

    public Task AddEventAsync(string title, string body, DateTime start, DateTime end, bool isAllDay)
    {
        // Fail affects only AddEventAsync; AddTaskAsync still records even when Fail is on.
        if (Fail) throw new HttpRequestException("Google API エラー 500");
        Events.Add((title, start, end, isAllDay));
        return Task.CompletedTask;
    }

    public Task AddTaskAsync(string title, string notes, DateTime? due)
    {
        Tasks.Add((title, due));
        return Task.CompletedTask;
    }

    public Task<string> TestConnectionAsync() => Task.FromResult("OK");
}
