/*
 * Declares an update check against the current version that returns UpdateInfo or null.
 */
namespace TaskCatcher.Core.Abstractions;
public interface IUpdateChecker { Task<UpdateInfo?> CheckAsync(Version current); }
