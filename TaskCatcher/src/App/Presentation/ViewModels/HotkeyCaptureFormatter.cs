/*
 * Builds the hotkey label: present modifiers in fixed Ctrl, Alt, Shift, Win order, then the main
 * key unless empty or "None", joined by " + ", so Control, Alt and T give "Ctrl + Alt + T".
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace TaskCatcher.App.Presentation.ViewModels;

public static class HotkeyCaptureFormatter
{
    public static string Format(string key, IReadOnlyList<string> modifiers)
    {
        var parts = new List<string>();
        if (modifiers.Contains("Control")) parts.Add("Ctrl");
        if (modifiers.Contains("Alt")) parts.Add("Alt");
        if (modifiers.Contains("Shift")) parts.Add("Shift");
        if (modifiers.Contains("Windows")) parts.Add("Win");
        if (!string.IsNullOrEmpty(key) && key != "None") parts.Add(key);
        return parts.Count == 0 ? "(なし)" : string.Join(" + ", parts);
    }
}
