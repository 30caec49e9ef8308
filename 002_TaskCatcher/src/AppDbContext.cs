using System;
using System.IO;
using Microsoft.EntityFrameworkCore;

namespace TaskCatcher;

public class AppDbContext : DbContext
{
    public DbSet<TaskItem> Tasks { get; set; } = null!;
    public DbSet<Owner> Owners { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        // The database file sits in the application's base directory, so each install folder has
        // its own task store.
        var dbPath = Path.Combine(baseDir, "tasks.db");
        optionsBuilder.UseSqlite($"Data Source={dbPath}");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // This seed row is created with the schema. Because its DisplayOrder is 1, LoadOwners
        // selects it as the default owner.
        modelBuilder.Entity<Owner>().HasData(new Owner { Id = 1, Name = "自分", DisplayOrder = 1, IsDeleted = false });
    }
}
