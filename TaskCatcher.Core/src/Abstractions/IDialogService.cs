/*
 * Declares a confirmation that returns a bool and an OK-only message.
 */
namespace TaskCatcher.Core.Abstractions;
public interface IDialogService
{
    bool Confirm(string message, string title);
    void Show(string message, string title);  // 通知（OKのみ）
}
