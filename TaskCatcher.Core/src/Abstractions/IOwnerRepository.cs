/*
 * Declares asynchronous owner queries for active or all owners, both ordered, plus a reset to seed
 * data, each with an optional cancellation token.
 */
using TaskCatcher.Core.Domain;
namespace TaskCatcher.Core.Abstractions;
public interface IOwnerRepository
{
    Task<List<Owner>> GetActiveOrderedAsync(CancellationToken ct = default);   // 有効な担当者（IsDeleted=false・DisplayOrder順）
    Task<List<Owner>> GetAllOrderedAsync(CancellationToken ct = default);
    Task ResetToSeedAsync(CancellationToken ct = default);                      // 担当者を初期データに戻す
}
