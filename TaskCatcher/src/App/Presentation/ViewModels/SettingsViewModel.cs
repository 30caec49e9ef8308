/*
 * Backs the settings window by loading stored preferences, the launch-at-sign-in flag and the
 * theme into itself and its child view models. On Save it builds a new AppSettings from the stored
 * one plus the edits, persists it, syncs startup registration and saves owner edits, then asks the
 * window to close. Theme changes apply as soon as the selection changes. The two confirmed resets
 * differ: one restores settings only, the other wipes tasks and restores owners to seed data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TaskCatcher.App.Services;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Logic;

namespace TaskCatcher.App.Presentation.ViewModels;

public partial class SettingsViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsStore _settings;
    private readonly IStartupService _startup;
    private readonly ITaskRepository _tasks;
    private readonly IOwnerRepository _ownerRepo;
    private readonly INotificationService _notify;
    private readonly IDialogService _dialog;
    private readonly ThemeService _theme;

    [ObservableProperty] private int _selectedSection;
    [ObservableProperty] private bool _startupEnabled;
    [ObservableProperty] private string _selectedTheme = "System";

    /// <summary>
    /// Runs whenever SelectedTheme changes, including in the constructor, so the choice is shown at
    /// once; the toolkit skips it when the new value equals the old, so a stored "System" does not
    /// call Apply at startup.
    /// </summary>
    partial void OnSelectedThemeChanged(string value)
    {
        _theme.Apply(value);
    }

    public GeneralSettingsViewModel General { get; }
    public AccountViewModel Account { get; }
    public OwnersViewModel Owners { get; }
    public AboutViewModel About { get; }

    /// <summary>
    /// Raised only after a successful save or on cancel, so a failed save keeps the window open.
    /// </summary>
    public event Action? CloseRequested;

    public SettingsViewModel(
        GeneralSettingsViewModel general,
        AccountViewModel account,
        OwnersViewModel owners,
        AboutViewModel about,
        ISettingsStore settings,
        IStartupService startup,
        ITaskRepository tasks,
        IOwnerRepository ownerRepo,
        INotificationService notify,
        IDialogService dialog,
        ThemeService theme)
    {
        General = general;
        Account = account;
        Owners = owners;
        About = about;
        _settings = settings;
        _startup = startup;
        _tasks = tasks;
        _ownerRepo = ownerRepo;
        _notify = notify;
        _dialog = dialog;
        _theme = theme;

        // Both child view models read the same Current snapshot; a null or empty stored theme
        // falls back to "System".
        General.LoadFrom(_settings.Current);
        Account.InitializeAccounts(_settings.Current.OutlookAccount);
        StartupEnabled = _startup.IsRegistered();
        SelectedTheme = string.IsNullOrEmpty(_settings.Current.Theme) ? "System" : _settings.Current.Theme;
    }

    [RelayCommand]
    private void Save()
    {
        try
        {
            // A new object is built rather than editing Current, so the stored settings stay
            // unchanged until Save; ToList gives the copy its own Modifiers list.
            var current = _settings.Current;
            var next = new AppSettings
            {
                SchemaVersion = current.SchemaVersion,
                Theme = SelectedTheme,
                IsFirstRun = current.IsFirstRun,
                OutlookAccount = Account.SelectedAccountForSave,
                Hotkey = new HotkeySettings
                {
                    Trigger = current.Hotkey.Trigger,
                    Key = current.Hotkey.Key,
                    Modifiers = current.Hotkey.Modifiers.ToList()
                },
                Defaults = new DefaultsSettings
                {
                    FromDays = current.Defaults.FromDays,
                    ToDays = current.Defaults.ToDays,
                    FromTime = current.Defaults.FromTime,
                    ToTime = current.Defaults.ToTime,
                    IsAllDay = current.Defaults.IsAllDay,
                    SyncOutlook = current.Defaults.SyncOutlook,
                    SyncOutlookTodo = current.Defaults.SyncOutlookTodo,
                    SyncGoogleCalendar = current.Defaults.SyncGoogleCalendar,
                    SyncGoogleTasks = current.Defaults.SyncGoogleTasks
                },
                List = new ListSettings
                {
                    FilterStartOnByDefault = current.List.FilterStartOnByDefault,
                    FilterEndOnByDefault = current.List.FilterEndOnByDefault
                }
            };

            // Runs after the copy, so General's edited values overwrite the copied fields while
            // the rest carry over as stored.
            General.WriteTo(next);
            _settings.Save(next);

            // An unchanged toggle leaves registration alone.
            if (_startup.IsRegistered() != StartupEnabled)
            {
                _startup.SetStartup(StartupEnabled);
            }

            // Runs after the settings are saved; if it throws, the settings stay saved and the
            // window stays open showing the error.
            Owners.SaveChanges();

            _notify.Info("設定を保存しました");
            CloseRequested?.Invoke();
        }
        catch (Exception ex)
        {
            _notify.Error($"設定の保存に失敗しました: {ex.Message}");
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void ResetSettings()
    {
        if (!_dialog.Confirm(
                "設定を初期状態に戻しますか？\n(ホットキーや初期値の設定がリセットされます)\n\n" +
                "※タスク・担当者データは削除されません。",
                "初期化の確認"))
        {
            return;
        }

        // Only the store is reset; General and Account reload from the new Current, while
        // StartupEnabled and SelectedTheme keep their on-screen values.
        _settings.Reset();
        General.LoadFrom(_settings.Current);
        Account.InitializeAccounts(_settings.Current.OutlookAccount);
        _notify.Info("設定を初期化しました");
    }

    [RelayCommand]
    private async Task ResetData()
    {
        if (!_dialog.Confirm(
                "【警告】\nすべての登録済みタスクと担当者データが完全に削除されます。\nこの操作は取り消せません。\n\n本当に実行しますか？",
                "データ全削除の確認"))
        {
            return;
        }

        try
        {
            // Tasks go first, then owners return to seed data, then Owners reloads to match; a
            // failure after the first await leaves the tasks already deleted.
            await _tasks.DeleteAllAsync();
            await _ownerRepo.ResetToSeedAsync();
            Owners.Reload();
            _dialog.Show("すべてのデータを削除し、初期状態に戻しました。", "完了");
        }
        catch (Exception ex)
        {
            _notify.Error($"削除中にエラーが発生しました: {ex.Message}");
        }
    }

    public void Dispose()
    {
        Owners.Dispose();
    }
}
