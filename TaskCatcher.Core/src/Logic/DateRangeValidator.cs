/*
 * Normalises a range: both dates lose their time of day, the end date is raised to the start date,
 * and same-day timed ranges keep the end time at or after the start time.
 */
namespace TaskCatcher.Core.Logic;

/// <summary>
/// 期間ルールの純粋な正規化ロジック（純粋関数でUI非依存）。
/// - 前半 ≦ 後半（前半が後なら後半を前半に揃える）。
/// - 時刻あり（非終日）かつ日付が同一のとき 開始時刻 ≦ 終了時刻（開始が後なら終了を開始と同じに揃える＝ゼロ期間はOK、終日はこの規則なし）。
/// </summary>
public static class DateRangeValidator
{
    public static (DateTime FromDate, DateTime ToDate, string FromTime, string ToTime) Normalize(
        DateTime fromDate, DateTime toDate, string fromTime, string toTime, bool isAllDay)
    {
        var f = fromDate.Date;
        var t = toDate.Date;
        if (f > t) t = f;

        // The ordinal compare relies on zero-padded HH:mm, e.g. from "10:30", to "09:00" sets
        // toTime to "10:30".
        if (!isAllDay && f == t && string.CompareOrdinal(fromTime, toTime) > 0) toTime = fromTime;

        return (f, t, fromTime, toTime);
    }
}
