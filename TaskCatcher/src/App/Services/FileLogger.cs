/*
 * Appends timestamped lines to a per-day text log under AppPaths.LogDir and never throws to its
 * caller.
 */
using System;
using System.IO;
using TaskCatcher.App.Infrastructure.Settings;

namespace TaskCatcher.App.Services;

/// <summary>プレーンテキストのログ出力。テレメトリは収集しない。</summary>
public static class FileLogger
{
    /// <summary>
    /// Serializes writes from different threads so lines from concurrent calls do not interleave
    /// within the same file.
    /// </summary>
    private static readonly object Gate = new();

    public static void Info(string message) => Write("INFO", message);

    /// <summary>
    /// With an exception, its full ToString (type, message, stack) follows the message on the next
    /// line.
    /// </summary>
    public static void Error(string message, Exception? ex = null) =>
        Write("ERROR", ex == null ? message : $"{message}{Environment.NewLine}{ex}");

    private static void Write(string level, string message)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.LogDir);
                // The file name follows the local date in the app-yyyyMMdd.log pattern, so a new
                // file starts at local midnight.
                var file = Path.Combine(
                    AppPaths.LogDir, $"app-{DateTime.Now:yyyyMMdd}.log");
                File.AppendAllText(
                    file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // ログ出力の失敗で処理を妨げない
        }
    }
}
