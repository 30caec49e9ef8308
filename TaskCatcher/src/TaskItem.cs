/*
 * Holds one stored task: title, optional date range, optional owner link, importance and
 * timestamps, with data annotations naming the key and foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TaskCatcher
{
    public class TaskItem
    {
        [Key]
        public int Id { get; set; }

        public string Title { get; set; } = "";
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int? OwnerId { get; set; }

        /// <summary>
        /// A null OwnerId leaves the task without an owner.
        /// </summary>
        [ForeignKey("OwnerId")]
        public virtual Owner? Owner { get; set; }

        public int Importance { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
    }
}
