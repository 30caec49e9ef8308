/*
 * Declares asynchronous, cancellable task storage: list all, add one, delete tasks older than an
 * exclusive cutoff, or delete everything.
 */
using TaskCatcher.Core.Domain;
namespace TaskCatcher.Core.Abstractions;
public interface ITaskRepository
{
    Task<List<TaskItem>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(TaskItem task, CancellationToken ct = default);
    Task DeleteOlderThanAsync(DateTime borderExclusive, CancellationToken ct = default);  // 指定日時より古いタスクを削除
    Task DeleteAllAsync(CancellationToken ct = default);                        // 全件削除
}
