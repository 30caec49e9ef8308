/*
 * Names the per-user data folder under the local application data and the files kept in it: the
 * log folder, the task database and the settings file.
 */
using System.IO;

namespace TaskCatcher.App.Infrastructure.Settings;

public static class AppPaths
{
    public static string DataDir { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskCatcher");
    public static string LogDir => Path.Combine(DataDir, "logs");
    public static string DbFile => Path.Combine(DataDir, "tasks.db");
    public static string SettingsFile => Path.Combine(DataDir, "settings.json");

    public static void EnsureCreated()
    {
        Directory.CreateDirectory(DataDir);
        Directory.CreateDirectory(LogDir);
    }
}
