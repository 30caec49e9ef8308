using TaskCatcher.Core.Domain;

namespace TaskCatcher.Core.Abstractions;

/// <summary>
/// Outlook連携の差し替え境界。
/// </summary>
public interface IOutlookSyncService
{
    /// <summary>Outlook予定表へ予定を追加（syncOutlookチェックボックスの呼び出し点）。</summary>
    void AddAppointment(TaskItem task, string ownerName);

    /// <summary>Outlook ToDoへタスクを追加（syncOutlookTodoチェックボックスの呼び出し点）。</summary>
    void AddTask(TaskItem task, string ownerName);

    /// <summary>Outlookへ接続できるか試し、結果メッセージを返す。</summary>
    string TestConnection();

    /// <summary>classic Outlookを起動する。起動できたらtrue。既定はfalse。</summary>
    bool LaunchClassicOutlook() => false;

    /// <summary>直前のTestConnectionが接続可能を示したか。既定はfalse。</summary>
    bool WasLastConnectionOk() => false;

    /// <summary>Outlookが持つアカウント（SmtpAddress）の一覧。既定は空。</summary>
    IReadOnlyList<string> GetAccounts() => [];
}
