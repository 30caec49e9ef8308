/*
 * Reads and resets the list of owners that tasks can be assigned to. Each method opens its own
 * short-lived context from the factory and disposes it on return. No state is shared between
 * calls, and the owners returned are detached snapshots.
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

public class OwnerRepository : IOwnerRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory;
    public OwnerRepository(IDbContextFactory<AppDbContext> factory) { _factory = factory; }

    public async Task<List<Owner>> GetActiveOrderedAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Skips soft-deleted owners, while GetAllOrderedAsync below keeps them.
        return await db.Owners.AsNoTracking()
            .Where(o => !o.IsDeleted)
            .OrderBy(o => o.DisplayOrder)
            .ToListAsync(ct);
    }

    public async Task<List<Owner>> GetAllOrderedAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Owners.AsNoTracking().OrderBy(o => o.DisplayOrder).ToListAsync(ct);
    }

    public async Task ResetToSeedAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // ExecuteDeleteAsync sends its DELETE at once, bypassing the change tracker, so the single
        // seed row below is inserted by a separate SaveChangesAsync.
        await db.Owners.ExecuteDeleteAsync(ct);
        db.Owners.Add(new Owner { Name = "自分", DisplayOrder = 1, IsDeleted = false });
        await db.SaveChangesAsync(ct);
    }
}
