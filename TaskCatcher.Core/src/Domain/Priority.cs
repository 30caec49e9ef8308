/*
 * Holds the importance range, one to ten, and its default of one.
 */
namespace TaskCatcher.Core.Domain;

/// <summary>重要度の範囲と既定値。</summary>
public static class Priority
{
    public const int Min = 1;
    public const int Max = 10;
    public const int Default = 1;
}
