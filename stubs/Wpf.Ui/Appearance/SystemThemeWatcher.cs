/*
 * Stands in for WPF-UI's SystemThemeWatcher: while the window is open, re-applies the Windows app
 * theme whenever the user's preferences change.
 */
using System.Windows;
using Microsoft.Win32;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance;

public static class SystemThemeWatcher
{
    public static void Watch(Window window, WindowBackdropType backdrop, bool updateAccents)
    {
        UserPreferenceChangedEventHandler handler = (_, _) =>
            window.Dispatcher.Invoke(ApplicationThemeManager.ApplySystemTheme);
        SystemEvents.UserPreferenceChanged += handler;
        window.Closed += (_, _) => SystemEvents.UserPreferenceChanged -= handler;
    }
}
