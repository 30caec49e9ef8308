/*
 * Holds a named mutex for the first running instance and a named event through which a second
 * launch wakes it; the first instance raises SecondInstanceRequested on a thread-pool thread.
 */
using System.Threading;

namespace TaskCatcher.App.Infrastructure.Platform;

public sealed class SingleInstanceGuard : IDisposable
{
    private const string MutexName = @"Local\TaskCatcher.SingleInstance";
    private const string SignalName = @"Local\TaskCatcher.SecondInstance";

    private readonly Mutex _mutex;
    private readonly EventWaitHandle? _signal;
    private readonly RegisteredWaitHandle? _wait;

    public bool IsPrimary { get; }
    public event Action? SecondInstanceRequested;

    public SingleInstanceGuard()
    {
        _mutex = new Mutex(true, MutexName, out var createdNew);
        IsPrimary = createdNew;
        if (!IsPrimary) return;
        _signal = new EventWaitHandle(false, EventResetMode.AutoReset, SignalName);
        _wait = ThreadPool.RegisterWaitForSingleObject(
            _signal, (_, _) => SecondInstanceRequested?.Invoke(), null, Timeout.Infinite, false);
    }

    /// <summary>Called by a second launch; does nothing when no first instance is listening.</summary>
    public static void SignalPrimary()
    {
        if (!EventWaitHandle.TryOpenExisting(SignalName, out var signal)) return;
        using (signal) signal.Set();
    }

    public void Dispose()
    {
        _wait?.Unregister(null);
        _signal?.Dispose();
        if (IsPrimary) _mutex.ReleaseMutex();
        _mutex.Dispose();
    }
}
