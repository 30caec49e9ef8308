/*
 * Stands in for WPF-UI's ApplicationTheme: the two themes TaskCatcher applies.
 */
namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Light,
    Dark,
}
