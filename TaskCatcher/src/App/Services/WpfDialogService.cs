/*
 * Shows modal message boxes that reach the foreground even while another application is active,
 * with Confirm returning true only for Yes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Services;

/// <summary>WPF の MessageBox による対話。キャプチャ中は他アプリのウィンドウがアクティブなため、
/// ダイアログを一時的な「所有者」にしてモーダルを前面へ引き出す。</summary>
public class WpfDialogService : IDialogService
{
    public bool Confirm(string message, string title) =>
        ShowCore(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    public void Show(string message, string title) =>
        ShowCore(message, title, MessageBoxButton.OK, MessageBoxImage.Information);

    private static MessageBoxResult ShowCore(string message, string title, MessageBoxButton buttons, MessageBoxImage icon)
    {
        // 自アプリに可視かつアクティブのウィンドウがあれば、それを所有者にして通常表示する。
        var active = Application.Current?.Windows.OfType<Window>()
            .FirstOrDefault(w => w.IsActive && w.IsVisible);
        if (active != null)
            return MessageBox.Show(active, message, title, buttons, icon);

        // 他アプリをキャプチャ中なので画面外の一時ウィンドウを所有者にする。既定のスタイルは適用しない。
        Window? owner = null;
        // Any exception inside, including one from the owned message box itself, falls back to an
        // unowned box.
        try
        {
            // A 1x1 borderless, topmost window far off-screen at -32000 acts as owner; it stays
            // out of the taskbar and is shown and activated so the message box opens in front.
            owner = new Window
            {
                Style = null,
                Width = 1,
                Height = 1,
                Left = -32000,
                Top = -32000,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                ShowActivated = true,
                Topmost = true
            };
            owner.Show();
            owner.Activate();
            var handle = new WindowInteropHelper(owner).Handle;
            // The handle is zero when no native window exists yet; the foreground call is then
            // skipped.
            if (handle != IntPtr.Zero)
                SetForegroundWindow(handle);
            // Blocks until the user answers; the finally block then closes the helper window.
            return MessageBox.Show(owner, message, title, buttons, icon);
        }
        catch
        {
            // 所有者ウィンドウの作成に失敗したら所有者なしで表示する（従来の挙動）。
            return MessageBox.Show(message, title, buttons, icon);
        }
        finally
        {
            // Runs on every path, including the unowned fallback, so the helper window never
            // outlives the dialog; owner is null when creation failed before assignment.
            owner?.Close();
        }
    }

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
}
