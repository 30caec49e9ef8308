/*
 * Backs the account settings page, showing the status of the classic desktop mail client and the
 * online calendar, each as text plus a gray, green or red brush. The constructor reads only saved
 * state, and the test commands do the real connection work. The mail client calls run on
 * thread-pool threads, and every failure is caught and shown through the dialog service. The view
 * must call InitializeAccounts to fill the account list, and SelectedAccountForSave turns the
 * chosen entry into the value to store.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows.Media;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Presentation.ViewModels;

public partial class AccountViewModel : ObservableObject
{
    /// <summary>
    /// Picking this label means no specific account; SelectedAccountForSave turns it into an empty
    /// string.
    /// </summary>
    public const string DefaultAccountLabel = "(既定のアカウント)";

    private readonly IOutlookSyncService _outlook;
    private readonly ICalendarSyncService _google;
    private readonly IDialogService _dialog;

    // --- Outlookの状態管理 ---
    [ObservableProperty]
    private string _outlookStatus = "未確認";

    [ObservableProperty]
    private Brush _outlookStatusBrush = NeutralBrush;

    // --- Googleの状態管理 ---
    [ObservableProperty]
    private string _googleStatus = "未確認";

    [ObservableProperty]
    private Brush _googleStatusBrush = NeutralBrush;

    // 連携対象アカウント
    public ObservableCollection<string> OutlookAccounts { get; } = new();

    [ObservableProperty]
    private string _selectedOutlookAccount;

    // 保存する値（「既定」選択時は空）
    public string SelectedAccountForSave
        => string.IsNullOrEmpty(SelectedOutlookAccount) || SelectedOutlookAccount == DefaultAccountLabel
           ? ""
           : SelectedOutlookAccount;

    /// <summary>
    /// These are static, so they are set before any instance is built and the field initializers
    /// above can already read NeutralBrush.
    /// </summary>
    private static readonly Brush NeutralBrush = Brushes.Gray;
    private static readonly Brush OkBrush = Brushes.Green;
    private static readonly Brush ErrorBrush = Brushes.Red;

    public AccountViewModel(
        IOutlookSyncService outlook,
        ICalendarSyncService google,
        IDialogService dialog)
    {
        _outlook = outlook;
        _google = google;
        _dialog = dialog;

        // ※重い通信テストは起動時には行わず、保存済みの状態を表示する
        //   「接続テスト」ボタンを押したときだけ実際の通信を行う
        if (_google.HasStoredCredential())
        {
            // Assigning the backing fields directly sets the starting values without raising
            // change notifications during construction.
            _googleStatus = "連携済み";
            _googleStatusBrush = OkBrush;
        }

        if (_outlook.WasLastConnectionOk())
        {
            _outlookStatus = "前回接続OK";
            _outlookStatusBrush = OkBrush;
        }
    }

    [RelayCommand]
    private async Task TestOutlook()
    {
        OutlookStatus = "接続中...";
        OutlookStatusBrush = NeutralBrush;

        try
        {
            // The mail client call runs on the thread pool; the string it returns becomes the
            // status text, and any exception it throws leads to the error branch.
            var info = await Task.Run(() => _outlook.TestConnection());

            OutlookStatus = info;
            OutlookStatusBrush = OkBrush;
            _dialog.Show($"接続成功！\n\n{info}", "接続テスト");
        }
        catch (Exception ex)
        {
            OutlookStatus = "接続エラー";
            OutlookStatusBrush = ErrorBrush;
            _dialog.Show($"Outlook接続エラー: {ex.Message}\n\nOutlookが起動しているか確認してください。", "テスト失敗");
        }
    }

    /// <summary>
    /// Classic Outlook（OUTLOOK.EXE）を起動する。
    /// </summary>
    [RelayCommand]
    private async Task LaunchOutlook()
    {
        try
        {
            // A false result means the classic client was not found, which gets its own message;
            // exceptions are reported separately below.
            var launched = await Task.Run(() => _outlook.LaunchClassicOutlook());

            if (launched)
            {
                _dialog.Show(
                    "classic Outlook を起動しました。\n起動後に「Outlook 接続テスト」で連携をご確認ください。",
                    "Outlook 起動");
            }
            else
            {
                _dialog.Show(
                    "classic 版 Outlook が見つかりませんでした。\nデスクトップ版 Outlook (classic) のインストール状況をご確認ください。\n※ New Outlook (new) のみでは連携できません。",
                    "Outlook が見つかりません");
            }
        }
        catch (Exception ex)
        {
            _dialog.Show($"Outlook の起動に失敗しました: {ex.Message}", "エラー");
        }
    }

    /// <summary>
    /// Outlookアカウント欄を初期化し、現在のアカウント一覧を非同期で読み込む。
    /// </summary>
    public void InitializeAccounts(string savedAccount)
    {
        OutlookAccounts.Clear();
        OutlookAccounts.Add(DefaultAccountLabel);
        // Adding the saved account now lets it be selected before the account list finishes
        // loading; the Contains check skips a saved value that equals the default label.
        if (!string.IsNullOrEmpty(savedAccount) && !OutlookAccounts.Contains(savedAccount))
        {
            OutlookAccounts.Add(savedAccount);
        }

        SelectedOutlookAccount = string.IsNullOrEmpty(savedAccount) ? DefaultAccountLabel : savedAccount;

        // Not awaited, so this method returns before the list is refreshed.
        _ = RefreshOutlookAccountsAsync();
    }

    [RelayCommand]
    private Task RefreshOutlookAccounts() => RefreshOutlookAccountsAsync();

    private async Task RefreshOutlookAccountsAsync()
    {
        var accounts = await Task.Run(() => _outlook.GetAccounts());

        // The selection is read before Clear so it can be restored once the list is rebuilt.
        var current = SelectedOutlookAccount;
        OutlookAccounts.Clear();
        OutlookAccounts.Add(DefaultAccountLabel);
        foreach (var a in accounts)
        {
            // Skips duplicates, such as an account whose name matches the default label or
            // repeats.
            if (!OutlookAccounts.Contains(a)) OutlookAccounts.Add(a);
        }
        // 取得できない場合も保存済み設定を残す
        if (!string.IsNullOrEmpty(current)
            && current != DefaultAccountLabel
            && !OutlookAccounts.Contains(current))
        {
            // Example: if "a@x" was selected but GetAccounts no longer returns it, it is added
            // back here so the saved choice stays selectable.
            OutlookAccounts.Add(current);
        }

        // After the step above, any non-empty current value is in the list, so this falls back to
        // the default label only when current is null or empty.
        SelectedOutlookAccount = !string.IsNullOrEmpty(current) && OutlookAccounts.Contains(current)
            ? current
            : DefaultAccountLabel;
    }

    [RelayCommand]
    private void UnlinkGoogle()
    {
        if (!_dialog.Confirm(
            "Google 連携を解除しますか？\nこの PC に保存された認証情報を削除します (Google アカウント側のデータは削除されません)。\n次回テスト/登録時に再度サインインが必要になります。",
            "連携解除の確認"))
        {
            return;
        }

        // Status goes back to neutral only when the delete reports success; otherwise the old
        // status stays.
        if (_google.ClearStoredCredential())
        {
            GoogleStatus = "未連携";
            GoogleStatusBrush = NeutralBrush;
            _dialog.Show("Google 連携を解除しました。", "連携解除");
        }
        else
        {
            _dialog.Show("連携情報の削除に失敗しました。", "エラー");
        }
    }

    [RelayCommand]
    private async Task TestGoogle()
    {
        GoogleStatus = "接続中...";
        GoogleStatusBrush = NeutralBrush;

        try
        {
            // This call is awaited directly instead of through Task.Run, and its returned string
            // becomes the status text.
            GoogleStatus = await _google.TestConnectionAsync();
            GoogleStatusBrush = OkBrush;
            _dialog.Show("Googleカレンダーへの接続に成功しました！", "接続テスト");
        }
        catch (Exception ex)
        {
            GoogleStatus = "接続エラー";
            GoogleStatusBrush = ErrorBrush;
            _dialog.Show($"エラーが発生しました:\n{ex.Message}\n\nインターネット接続や、認証画面での許可を確認してください。", "エラー");
        }
    }
}
