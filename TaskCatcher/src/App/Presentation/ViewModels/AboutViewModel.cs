/*
 * Backs the about page: the program's version and the update check, which asks before it opens the
 * download page. The check command is disabled while it runs.
 */
using System.Diagnostics;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Presentation.ViewModels;

public partial class AboutViewModel : ObservableObject
{
    private readonly IUpdateChecker _checker;
    private readonly IDialogService _dialog;
    private readonly Version _current = Assembly.GetExecutingAssembly().GetName().Version!;

    public AboutViewModel(IUpdateChecker checker, IDialogService dialog)
    {
        _checker = checker;
        _dialog = dialog;
    }

    // Only Major, Minor and Build are shown.
    public string VersionText => $"ver {_current.Major}.{_current.Minor}.{_current.Build}";

    [RelayCommand]
    private async Task CheckUpdate()
    {
        try
        {
            var update = await _checker.CheckAsync(_current);
            if (update == null)
            {
                _dialog.Show("お使いのバージョンは最新です。", "確認完了");
                return;
            }
            if (!_dialog.Confirm($"新しいバージョン ({update.Latest}) があります！\nダウンロードページを開きますか？", "アップデート")) return;
            // Only absolute http or https URLs are passed to the shell. Any other value from the
            // server only produces an error message.
            if (Uri.TryCreate(update.Url, UriKind.Absolute, out Uri? downloadUri) &&
                (downloadUri.Scheme == Uri.UriSchemeHttps || downloadUri.Scheme == Uri.UriSchemeHttp))
            {
                Process.Start(new ProcessStartInfo(downloadUri.AbsoluteUri) { UseShellExecute = true });
            }
            else
            {
                _dialog.Show("ダウンロードURLの形式が不正です。", "エラー");
            }
        }
        catch (Exception ex)
        {
            _dialog.Show("確認に失敗しました。\n" + ex.Message, "エラー");
        }
    }
}
