/*
 * Declares placing a window of a given size, returning its Left and Top.
 */
namespace TaskCatcher.Core.Abstractions;
public interface ICursorLocator { (double Left, double Top) PlaceWindow(double width, double height); }
