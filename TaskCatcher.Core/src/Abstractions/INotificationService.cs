/*
 * Declares sending informational and error messages as separate calls.
 */
namespace TaskCatcher.Core.Abstractions;
public interface INotificationService { void Info(string message); void Error(string message); }
