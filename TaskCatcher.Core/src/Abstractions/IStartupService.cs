/*
 * Declares checking and setting whether the app is registered for startup.
 */
namespace TaskCatcher.Core.Abstractions;
public interface IStartupService { bool IsRegistered(); void SetStartup(bool enabled); }
