/*
 * Stands in for WPF-UI's WindowBackdropType. The backdrop itself is drawn by a renderer, which this
 * stand-in does not rebuild: the value is accepted and ignored.
 */
namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    Mica,
}
