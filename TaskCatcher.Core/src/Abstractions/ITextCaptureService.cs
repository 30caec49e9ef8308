/*
 * Declares asynchronously capturing the currently selected text as a string.
 */
namespace TaskCatcher.Core.Abstractions;
public interface ITextCaptureService { Task<string> CaptureSelectedTextAsync(); }
