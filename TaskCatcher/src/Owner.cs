/*
 * Stores one owner; rows flagged IsDeleted remain stored but drop out of the owner picker.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskCatcher;

public class Owner
{
    [Key]
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int DisplayOrder { get; set; }
    public bool IsDeleted { get; set; }
}
