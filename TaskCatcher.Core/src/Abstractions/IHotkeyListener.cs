/*
 * Declares a disposable listener that raises Triggered, applies a binding and can suspend.
 */
using TaskCatcher.Core.Domain;

namespace TaskCatcher.Core.Abstractions;
public interface IHotkeyListener : IDisposable
{
    event Action Triggered;
    void Apply(HotkeyBinding binding);
    void Suspend();
}
