/*
 * Maps the stored theme name onto Wpf.Ui theme calls and can keep a window following the system
 * theme.
 */
using System.Windows;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace TaskCatcher.App.Services;

/// <summary>テーマ適用サービス。</summary>
public class ThemeService
{
    public void Apply(string theme)
    {
        // Only the exact strings "Light" and "Dark" force a theme with a Mica backdrop; any other
        // value, including null or different casing, follows the system theme.
        switch (theme)
        {
            case "Light":
                ApplicationThemeManager.Apply(ApplicationTheme.Light, WindowBackdropType.Mica, true);
                break;
            case "Dark":
                ApplicationThemeManager.Apply(ApplicationTheme.Dark, WindowBackdropType.Mica, true);
                break;
            default:
                ApplicationThemeManager.ApplySystemTheme();
                break;
        }
    }

    public void Watch(Window window) =>
        SystemThemeWatcher.Watch(window, WindowBackdropType.Mica, true);
}
