namespace TaskCatcher.Core.Logic;


/// <summary>
/// 保存リクエスト（Add Taskの入力ひとかたまり）。Logicに置くUI非依存のデータ。
/// Dateは日、TimeはHH:mm文字列。
/// </summary>
public record TaskDraft(
    string Title,
    string Memo,
    DateTime FromDate,
    DateTime ToDate,
    string FromTime,
    string ToTime,
    bool IsAllDay,
    int? OwnerId,
    int Importance);   // 1..10
