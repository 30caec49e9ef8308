/*
 * Builds a hotkey binding from stored settings, with a case-sensitive trigger parse that falls
 * back to KeyCombo.
 */
using TaskCatcher.Core.Domain;

namespace TaskCatcher.Core.Logic;

/// <summary>AppSettings（Logic）からHotkeyBinding（Domain）への変換。</summary>
public static class SettingsMapper
{
    public static HotkeyBinding ToBinding(AppSettings s) => new(
        Enum.TryParse<HotkeyTrigger>(s.Hotkey.Trigger, out var t) ? t : HotkeyTrigger.KeyCombo,
        s.Hotkey.Key,
        s.Hotkey.Modifiers);
}
