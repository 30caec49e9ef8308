/*
 * Builds the bodies for calendar items as owner and importance lines followed by the memo. Outlook
 * swaps a blank memo for a placeholder and adds a footer, while Google uses the memo unchanged.
 */
namespace TaskCatcher.Core.Logic;

/// <summary>
/// カレンダー連携・本文組み立ての純粋関数。
/// </summary>
public static class SyncBodyBuilder
{
    public static string BuildOutlookBody(string ownerName, int importance, string memo)
    {
        var note = string.IsNullOrWhiteSpace(memo) ? "(なし)" : memo;
        return $"担当: {ownerName}\n重要度: {importance}\n------------------\n{note}\n------------------\n(TaskCatcherから登録)";
    }

    public static string BuildGoogleBody(string ownerName, int importance, string memo)
        => $"担当: {ownerName}\n重要度: {importance}\n--\n{memo}";
}
