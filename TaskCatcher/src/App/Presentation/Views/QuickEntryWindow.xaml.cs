/*
 * Keeps one long-lived window that reads the text selected in the active application, pre-fills
 * the view model with it and shows itself at the cursor. It only ever hides: closing, Escape, a
 * save and the list or settings buttons all hide it, and App calls ShowForCapture again on the
 * same instance. Owner loading, capture and owner adding run asynchronously, and their failures
 * are logged and shown as a notification instead of propagating.
 */
using System;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.App.Services;
using TaskCatcher.Core.Abstractions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace TaskCatcher.App.Presentation.Views;

/// <summary>クイック登録ウィンドウ。</summary>
public partial class QuickEntryWindow : FluentWindow
{
    private readonly QuickEntryViewModel _vm;
    private readonly ITextCaptureService _capture;
    private readonly ICursorLocator _cursor;
    private readonly INotificationService _notify;

    public event Action? OpenListRequested;
    public event Action? OpenSettingsRequested;

    public QuickEntryWindow(QuickEntryViewModel vm, ITextCaptureService capture,
        ICursorLocator cursor, INotificationService notify)
    {
        InitializeComponent();
        _vm = vm;
        _capture = capture;
        _cursor = cursor;
        _notify = notify;
        DataContext = vm;
        vm.Saved += Hide; // 確定保存で閉じる（枠外クリック・非アクティブ化で閉じない）
    }

    /// <summary>
    /// This method is async void, so its catch is the only place where errors from owner loading,
    /// capture or placement are handled.
    /// </summary>
    public async void ShowForCapture()
    {
        try
        {
            await _vm.LoadOwnersAsync();
            // Capture runs before Show, so this window is not yet shown or activated while the
            // selected text is read.
            var text = await _capture.CaptureSelectedTextAsync();
            _vm.ResetForNewCapture(text);
            // Before the first Show, ActualWidth and ActualHeight are 0, so placement uses the
            // declared Width and a height of 640.
            var (left, top) = _cursor.PlaceWindow(
                ActualWidth > 0 ? ActualWidth : Width, ActualHeight > 0 ? ActualHeight : 640);
            Left = left;
            Top = top;
            Show();
            Activate();
            // Turning Topmost on and then off brings the window above others once without keeping
            // it on top.
            Topmost = true;
            Topmost = false;
            TitleTextBox.Focus();
            // Puts the caret at the end of the title text, or at 0 when Text is null.
            TitleTextBox.CaretIndex = TitleTextBox.Text?.Length ?? 0;
        }
        catch (Exception ex)
        {
            FileLogger.Error("QuickEntryWindow.ShowForCapture failed", ex);
            _notify.Error("クイック登録の表示に失敗しました: " + ex.Message);
        }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Hide();
        // Any modifier combination that includes Ctrl, such as Ctrl+Shift+Enter, saves; plain
        // Enter is not handled here.
        if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Control) != 0 && _vm.SaveCommand.CanExecute(null))
            _vm.SaveCommand.Execute(null);
    }

    private void OnClose(object sender, RoutedEventArgs e) => Hide();

    private void OnOpenList(object sender, RoutedEventArgs e)
    {
        Hide();
        OpenListRequested?.Invoke();
    }

    private void OnOpenSettings(object sender, RoutedEventArgs e)
    {
        Hide();
        OpenSettingsRequested?.Invoke();
    }

    /// <summary>担当者フィールドの「+」: モーダルで名称を入力して登録する。</summary>
    private async void OnAddOwner(object sender, RoutedEventArgs e)
    {
        try
        {
            var dlg = new OwnerQuickAddDialog();
            // Cancel, or a blank or whitespace-only name, adds nothing; the name is trimmed before
            // it is passed on.
            if (dlg.ShowDialog() == true && !string.IsNullOrWhiteSpace(dlg.OwnerName))
                await _vm.AddOwnerAsync(dlg.OwnerName.Trim());
        }
        catch (Exception ex)
        {
            FileLogger.Error("QuickEntryWindow.OnAddOwner failed", ex);
            _notify.Error("担当者の追加に失敗しました: " + ex.Message);
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Cancelling keeps alive the instance App holds, ready for the next capture.
        e.Cancel = true;
        Hide();
    }
}
