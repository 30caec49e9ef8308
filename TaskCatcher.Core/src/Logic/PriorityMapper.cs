/*
 * Maps importance to Outlook importance, e.g. 5 gives 2, 1 gives 1, 0 gives 0, and -1 gives 1.
 */
namespace TaskCatcher.Core.Logic;

/// <summary>
/// 重要度からOutlookのImportance（0=Low, 1=Normal, 2=High）へのマッピング。
/// 2以上はHigh、0はLow、それ以外はNormal。
/// </summary>
public static class PriorityMapper
{
    public static int ToOutlookImportance(int importance) => importance >= 2 ? 2 : (importance != 0 ? 1 : 0);
}
