using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using TaskCatcher.Core.Domain;

namespace TaskCatcher;

public class AppDbContext : DbContext
{
    public DbSet<TaskItem> Tasks { get; set; } = null!;
    public DbSet<Owner> Owners { get; set; } = null!;

    public AppDbContext() { }

    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The program configures the context through its factory (AppPaths.DbFile); this file in
        // the application's base directory serves only when nothing configured it, as for the
        // design-time tools.
        if (optionsBuilder.IsConfigured) return;
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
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
