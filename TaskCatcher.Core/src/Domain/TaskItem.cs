/*
 * Describes a stored task. A null FromDate or ToDate means no deadline, OwnerId optionally links
 * to an Owner, and both timestamps default to local time at construction.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TaskCatcher.Core.Domain;

/// <summary>
/// やること（業務の1件）。
/// FromDate/ToDateはnull＝期限なし。
/// </summary>
public class TaskItem
{
    [Key] public int Id { get; set; }
    public DateTime? FromDate { get; set; }   // null = 期限なし
    public DateTime? ToDate { get; set; }
    public string Title { get; set; } = "";
    public string Memo { get; set; } = "";    // 自由記述
    public int? OwnerId { get; set; }         // 担当者（Owner）への参照
    [ForeignKey(nameof(OwnerId))] public Owner? Owner { get; set; }
    public int Importance { get; set; } = Priority.Default;   // 1-10
    /// <summary>
    /// TaskDraftAssembler.ToTaskItem overwrites both timestamps with its now argument.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
