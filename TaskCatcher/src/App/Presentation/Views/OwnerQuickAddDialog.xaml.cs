/*
 * Modal name prompt: OK or Enter stores the typed text in OwnerName and closes with true, while
 * Cancel or Escape closes with false.
 */
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace TaskCatcher.App.Presentation.Views;

/// <summary>クイック登録の「担当者を登録」モーダル。名称を入力して確定する。</summary>
public partial class OwnerQuickAddDialog : FluentWindow
{
    /// <summary>確定時に入力された担当者名。</summary>
    public string OwnerName { get; private set; } = "";

    public OwnerQuickAddDialog()
    {
        InitializeComponent();
        // Focus is set on Loaded so typing can begin immediately.
        Loaded += (_, _) => NameTextBox.Focus();
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // Stores the raw text; the caller does the trimming and the blank check.
        OwnerName = NameTextBox.Text;
        DialogResult = true;
    }

    private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) OnOk(sender, e);
        if (e.Key == Key.Escape) OnCancel(sender, e);
    }
}
