/*
 * Turns a TaskDraft into a new TaskItem. ResolveRange keeps only the dates and, unless the draft
 * is all-day, adds the parsed HH:mm times. ToTaskItem then copies the remaining fields and stamps
 * both timestamps with the given now, leaving Id unset.
 */
using TaskCatcher.Core.Domain;

namespace TaskCatcher.Core.Logic;

/// <summary>
/// TaskDraft（入力のかたまり）→ TaskItem（DB保存用の表現）への組み立て（純粋クラス）。
/// 時刻解析は公開static ParseTime に統一する。
/// </summary>
public static class TaskDraftAssembler
{
    /// <summary>Draft の (FromDate,ToDate,FromTime,ToTime,IsAllDay) からDB保存用の日時組1セットを返す。終日なら日付のみ。</summary>
    public static (DateTime FromDate, DateTime ToDate) ResolveRange(TaskDraft d)
    {
        var f = d.FromDate.Date; var t = d.ToDate.Date;
        // For example, a ToTime of "10:30" adds 10 h 30 min to midnight of the date, and an
        // unparsable time leaves the date at midnight.
        if (!d.IsAllDay) { f += ParseTime(d.FromTime); t += ParseTime(d.ToTime); }
        return (f, t);
    }

    /// <summary>TaskDraft -> TaskItem（Idは未設定＝新規）。</summary>
    public static TaskItem ToTaskItem(TaskDraft d, DateTime now)
    {
        var (f, t) = ResolveRange(d);
        return new TaskItem
        {
            Title = d.Title, Memo = d.Memo,
            FromDate = f, ToDate = t,
            OwnerId = d.OwnerId, Importance = d.Importance,
            CreatedAt = now, UpdatedAt = now,
        };
    }

    /// <summary>「HH:mm」文字列を TimeSpan に解釈する。不正は TimeSpan.Zero。</summary>
    public static TimeSpan ParseTime(string time)
    {
        if (!string.IsNullOrWhiteSpace(time))
        {
            var parts = time.Split(':');
            // Any integers are accepted, so "25:00" gives one day and one hour rather than Zero.
            if (parts.Length == 2 && int.TryParse(parts[0], out var h) && int.TryParse(parts[1], out var m))
                return new TimeSpan(h, m, 0);
        }
        return TimeSpan.Zero;
    }
}
