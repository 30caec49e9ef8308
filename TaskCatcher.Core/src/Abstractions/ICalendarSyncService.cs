namespace TaskCatcher.Core.Abstractions;

/// <summary>
/// Google Calendar／Google Tasks連携の差し替え境界。
/// Add Task画面のGoogle連携チェックボックスが有効なとき、保存時にここを呼ぶ。
/// </summary>
public interface ICalendarSyncService
{
    /// <summary>Google Calendarへ予定を追加。</summary>
    Task AddEventAsync(string title, string body, DateTime start, DateTime end, bool isAllDay);

    /// <summary>Google Tasksへタスクを追加。</summary>
    Task AddTaskAsync(string title, string notes, DateTime? due);

    /// <summary>認証・疎通確認の入口。結果メッセージを返す。</summary>
    Task<string> TestConnectionAsync();

    /// <summary>保存済みの認証情報があるか。既定はfalse。</summary>
    bool HasStoredCredential() => false;

    /// <summary>保存済みの認証情報を消去する。消去できたらtrue。既定はfalse。</summary>
    bool ClearStoredCredential() => false;
}
