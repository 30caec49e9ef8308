/*
 * Declares placing a window of a given size, returning a Left and Right pair.
 */
namespace TaskCatcher.Core.Abstractions;
public interface ICursorLocator { (double Left, double Right) PlaceWindow(double width, double height); }
