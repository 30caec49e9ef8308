/*
 * Stands in for WPF-UI's FluentWindow (the package is not served by the registry): a plain Window
 * whose background and text brushes are resource references, so ApplicationThemeManager recolours
 * every open window when it changes the theme.
 */
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
    public FluentWindow()
    {
        SetResourceReference(BackgroundProperty, Appearance.ApplicationThemeManager.BackgroundBrushKey);
        SetResourceReference(ForegroundProperty, Appearance.ApplicationThemeManager.ForegroundBrushKey);
    }
}
