/*
 * Keeps AppSettings in one JSON file. Load reads it, or on a first run writes the defaults; Current
 * is the settings last loaded, saved or reset, loaded on first use.
 */
using System.IO;
using System.Text.Json;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Logic;

namespace TaskCatcher.App.Infrastructure.Settings;

public class JsonSettingsStore : ISettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _file;
    private AppSettings? _current;

    public JsonSettingsStore(string file) { _file = file; }

    public AppSettings Current => _current ?? Load();

    public AppSettings Load()
    {
        if (!File.Exists(_file))
        {
            Save(AppSettings.CreateDefault());
            return _current!;
        }
        _current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_file), Options) ?? AppSettings.CreateDefault();
        return _current;
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file))!);
        File.WriteAllText(_file, JsonSerializer.Serialize(settings, Options));
        _current = settings;
    }

    public void Reset() => Save(AppSettings.CreateDefault());
}
