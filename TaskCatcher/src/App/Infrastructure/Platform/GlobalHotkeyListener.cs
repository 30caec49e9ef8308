/*
 * Raises Triggered for the configured global hotkey. A key combination is registered with Windows
 * as a system hotkey on a message-only window; the double-press and double-right-click triggers
 * watch low-level keyboard or mouse hooks and fire on two presses within the system double-click
 * time. Apply replaces what was registered before; Suspend removes it until the next Apply. The
 * hooks and the window belong to the UI thread, which calls Apply.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using TaskCatcher.App.Services;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;

namespace TaskCatcher.App.Infrastructure.Platform;

public sealed class GlobalHotkeyListener : IHotkeyListener
{
    private const int HotkeyId = 1;
    private const int WmHotkey = 0x0312;
    private const int WmKeyDown = 0x0100, WmKeyUp = 0x0101, WmSysKeyDown = 0x0104, WmSysKeyUp = 0x0105;
    private const int WmRButtonDown = 0x0204;

    private readonly INotificationService _notify;
    private HwndSource? _window;
    private bool _registered;
    private IntPtr _hook;
    /// <summary>Kept in a field so the collector does not free the callback Windows holds.</summary>
    private HookProc? _hookProc;
    private int[] _watchedKeys = [];
    private bool _watchedDown;
    private uint _lastPress;
    private bool _pressPending;

    public event Action? Triggered;

    public GlobalHotkeyListener(INotificationService notify) { _notify = notify; }

    public void Apply(HotkeyBinding binding)
    {
        Suspend();
        var ok = binding.Trigger switch
        {
            HotkeyTrigger.DoubleShift => InstallKeyboardHook(0xA0, 0xA1),   // VK_LSHIFT, VK_RSHIFT
            HotkeyTrigger.DoubleCtrl => InstallKeyboardHook(0xA2, 0xA3),    // VK_LCONTROL, VK_RCONTROL
            HotkeyTrigger.DoubleAlt => InstallKeyboardHook(0xA4, 0xA5),     // VK_LMENU, VK_RMENU
            HotkeyTrigger.DoubleRightClick => InstallHook(14 /* WH_MOUSE_LL */, MouseProc),
            _ => RegisterCombination(binding),
        };
        if (!ok)
        {
            FileLogger.Error($"Hotkey registration failed: {binding.Trigger} {string.Join("+", binding.Modifiers)} {binding.Key}");
            _notify.Error("ホットキーの登録に失敗しました。");
        }
    }

    public void Suspend()
    {
        if (_registered) UnregisterHotKey(_window!.Handle, HotkeyId);
        _registered = false;
        if (_hook != IntPtr.Zero) UnhookWindowsHookEx(_hook);
        _hook = IntPtr.Zero;
        _pressPending = false;
        _watchedDown = false;
    }

    public void Dispose()
    {
        Suspend();
        _window?.Dispose();
        _window = null;
    }

    private bool RegisterCombination(HotkeyBinding binding)
    {
        if (!Enum.TryParse<Key>(binding.Key, out var key) || key == Key.None) return false;
        uint mods = 0x4000; // MOD_NOREPEAT
        foreach (var m in binding.Modifiers)
        {
            mods |= m switch { "Alt" => 0x1u, "Control" => 0x2u, "Shift" => 0x4u, "Windows" => 0x8u, _ => 0u };
        }
        if (_window == null)
        {
            // A message-only window (parent HWND_MESSAGE) receives WM_HOTKEY.
            _window = new HwndSource(new HwndSourceParameters("TaskCatcherHotkey") { ParentWindow = new IntPtr(-3) });
            _window.AddHook(WndProc);
        }
        _registered = RegisterHotKey(_window.Handle, HotkeyId, mods, (uint)KeyInterop.VirtualKeyFromKey(key));
        return _registered;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WmHotkey && wParam.ToInt32() == HotkeyId)
        {
            handled = true;
            Triggered?.Invoke();
        }
        return IntPtr.Zero;
    }

    private bool InstallKeyboardHook(params int[] keys)
    {
        _watchedKeys = keys;
        return InstallHook(13 /* WH_KEYBOARD_LL */, KeyboardProc);
    }

    private bool InstallHook(int hookType, HookProc proc)
    {
        _hookProc = proc;
        using var module = Process.GetCurrentProcess().MainModule!;
        _hook = SetWindowsHookEx(hookType, proc, GetModuleHandle(module.ModuleName), 0);
        return _hook != IntPtr.Zero;
    }

    /// <summary>
    /// A press of the watched modifier counts only on its first key-down (not auto-repeat); any
    /// other key in between cancels the pending press, so only the modifier alone fires.
    /// </summary>
    private IntPtr KeyboardProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0)
        {
            var info = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
            var msg = wParam.ToInt32();
            var watched = Array.IndexOf(_watchedKeys, (int)info.vkCode) >= 0;
            if (msg is WmKeyDown or WmSysKeyDown)
            {
                if (!watched) _pressPending = false;
                else if (!_watchedDown)
                {
                    _watchedDown = true;
                    RegisterPress(info.time);
                }
            }
            else if (watched && msg is WmKeyUp or WmSysKeyUp)
            {
                _watchedDown = false;
            }
        }
        return CallNextHookEx(_hook, code, wParam, lParam);
    }

    private IntPtr MouseProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0 && wParam.ToInt32() == WmRButtonDown)
        {
            RegisterPress(Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam).time);
        }
        return CallNextHookEx(_hook, code, wParam, lParam);
    }

    /// <summary>The second press within the double-click time fires and starts over.</summary>
    private void RegisterPress(uint time)
    {
        if (_pressPending && time - _lastPress <= GetDoubleClickTime())
        {
            _pressPending = false;
            Triggered?.Invoke();
            return;
        }
        _pressPending = true;
        _lastPress = time;
    }

    private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct KBDLLHOOKSTRUCT { public uint vkCode, scanCode, flags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    private struct MSLLHOOKSTRUCT { public int x, y; public uint mouseData, flags, time; public IntPtr dwExtraInfo; }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int hookType, HookProc proc, IntPtr module, uint threadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr hook);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern uint GetDoubleClickTime();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string name);
}
