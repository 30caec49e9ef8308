/*
 * Stores, lists and removes captured tasks through a context factory. Each call builds, uses and
 * disposes its own context, so results are untracked and writes are committed before the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;

namespace TaskCatcher.App.Infrastructure.Data;

public class TaskRepository : ITaskRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory;
    public TaskRepository(IDbContextFactory<AppDbContext> factory) { _factory = factory; }

    public async Task<List<TaskItem>> GetAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Tasks.AsNoTracking().ToListAsync(ct);
    }

    public async Task AddAsync(TaskItem task, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Tasks.Add(task);
        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteOlderThanAsync(DateTime borderExclusive, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Runs as one SQL DELETE without loading rows. Tasks with no end date are never removed,
        // and the bound is exclusive, so a task ending exactly at the border is kept.
        await db.Tasks.Where(t => t.ToDate != null && t.ToDate < borderExclusive).ExecuteDeleteAsync(ct);
    }

    public async Task DeleteAllAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Removes every task row in one statement without loading any of them into memory.
        await db.Tasks.ExecuteDeleteAsync(ct);
    }
}
