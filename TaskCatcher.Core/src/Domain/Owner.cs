/*
 * Describes an owner row keyed by Id. Deleted owners stay stored with IsDeleted set, and
 * DisplayOrder sorts them.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskCatcher.Core.Domain;

/// <summary>
/// 担当者マスタ（Owner）。論理削除はIsDeletedで表す。
/// </summary>
public class Owner
{
    [Key] public int Id { get; set; }
    public string Name { get; set; } = "";
    public int DisplayOrder { get; set; }
    public bool IsDeleted { get; set; }   // 論理削除フラグ

}
