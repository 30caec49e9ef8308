/*
 * Reads the text selected in the focused application: clears the clipboard, sends Ctrl+C with
 * SendInput and polls the clipboard for the copy. Runs on the UI thread, which owns the clipboard.
 */
using System.Runtime.InteropServices;
using System.Windows;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Infrastructure.Platform;

public class ClipboardTextCapture : ITextCaptureService
{
    public async Task<string> CaptureSelectedTextAsync()
    {
        // ① ホットキーが押された瞬間にコピーを開始せず、
        // ユーザーが離す（後追いで押し込む）のを少し待ちます
        await Task.Delay(300); // ★300ms待つ (これでキーの多重入力事故を防ぐ)

        // ② クリップボードを完全に空にする
        Clipboard.Clear();

        // ③ Ctrl+C を送信
        // Copies the selection in whichever window has focus. The clipboard was cleared first, so
        // any text found afterwards comes from this copy.
        SendCtrlC();

        // ④ コピー完了を待つ
        await Task.Delay(50);

        // ⑤ クリップボードを読み取る
        // Polls up to 10 times, 50 ms apart. With the earlier 50 ms wait, that is about 550 ms at
        // most. If no text arrives, the form opens with an empty title.
        for (int i = 0; i < 10; i++)
        {
            if (Clipboard.ContainsText())
            {
                return Clipboard.GetText();
            }
            await Task.Delay(50);
        }
        return "";
    }

    private const ushort VkControl = 0x11;
    private const ushort VkC = 0x43;
    private const uint KeyEventKeyUp = 0x0002;

    private static void SendCtrlC()
    {
        INPUT Key(ushort vk, uint flags) => new() { type = 1 /* INPUT_KEYBOARD */, u = new InputUnion { ki = new KEYBDINPUT { wVk = vk, dwFlags = flags } } };
        var inputs = new[] { Key(VkControl, 0), Key(VkC, 0), Key(VkC, KeyEventKeyUp), Key(VkControl, KeyEventKeyUp) };
        SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT { public uint type; public InputUnion u; }

    /// <summary>The mouse member is the largest, so it sets the size SendInput checks.</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion { [FieldOffset(0)] public MOUSEINPUT mi; [FieldOffset(0)] public KEYBDINPUT ki; }

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT { public int dx, dy; public uint mouseData, dwFlags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT { public ushort wVk, wScan; public uint dwFlags, time; public IntPtr dwExtraInfo; }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, INPUT[] inputs, int size);
}
