/*
 * Declares loading, saving and resetting AppSettings, with Current exposing the settings in use.
 */
using TaskCatcher.Core.Logic;

namespace TaskCatcher.Core.Abstractions;
public interface ISettingsStore
{
    AppSettings Current { get; }
    AppSettings Load();
    void Save(AppSettings settings);
    void Reset();                                                    // 初期値戻し
}
