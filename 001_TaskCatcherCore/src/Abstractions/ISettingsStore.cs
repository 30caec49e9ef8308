/*
 * Declares loading, saving and resetting AppSettings, with Current exposing the settings in use.
 */
namespace TaskCatcher.Core.Abstractions;
public interface ISettingsStore
{
    TaskCatcher.Core.Logic.AppSettings Current { get; }
    TaskCatcher.Core.Logic.AppSettings Load();
    void Save(TaskCatcher.Core.Logic.AppSettings settings);
    void Reset();                                                    // 初期値戻し
}
