/*
 * Boots the tray application in a fixed order: global exception logging, a single-instance check,
 * then the host, database migration, settings and theme, tray icon, the one reused quick-entry
 * window, the hotkey and first-run startup registration. The quick-entry window is resolved once
 * and kept for the whole run. The task list and settings windows are resolved on each opening
 * inside their own DI scope. The hotkey, a second launch, a tray double-click and the tray menu
 * all lead to ShowQuickEntry, and closing settings re-reads the stored settings to re-apply theme
 * and hotkey.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using H.NotifyIcon;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.App.Infrastructure.Platform;
using TaskCatcher.App.Infrastructure.Settings;
using TaskCatcher.App.Infrastructure.Sync;
using TaskCatcher.App.Infrastructure.Update;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.App.Presentation.Views;
using TaskCatcher.App.Services;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Logic;

namespace TaskCatcher.App;

/// <summary>アプリケーション本体。起動順序の要。</summary>
public partial class App : Application
{
    /// <summary>
    /// Null until OnStartup builds it, and it stays null in a secondary instance, which is why
    /// OnExit and the exception handler use null-conditional calls.
    /// </summary>
    private IHost? _host;
    private SingleInstanceGuard? _guard;
    /// <summary>
    /// Read lazily by ToastService through App.Current, so notifications raised before InitTray
    /// assigns it are silently dropped.
    /// </summary>
    private TaskbarIcon? _trayIcon;
    /// <summary>
    /// The single instance reused for every capture; its OnClosing hides it instead of closing it.
    /// </summary>
    private QuickEntryWindow? _quickEntry;

    protected override void OnStartup(StartupEventArgs e)
    {
        // 未処理例外のログ記録・最小化
        DispatcherUnhandledException += (_, args) =>
        {
            FileLogger.Error("Unhandled dispatcher exception", args.Exception);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of terminating it.
            args.Handled = true;
            // Before the tray exists the toast accessor returns null, so this shows nothing; any
            // throw from the notification path is swallowed so the handler itself cannot fail.
            try { _host?.Services.GetService<INotificationService>()?.Error("エラーが発生しました: " + args.Exception.Message); }
            catch { /* 通知失敗は無視 */ }
        };
        // Domain-level exceptions can only be logged; when ExceptionObject is not an Exception,
        // the cast yields null and only the message is written.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            FileLogger.Error("Unhandled domain exception", args.ExceptionObject as Exception);

        // 多重起動防止
        _guard = new SingleInstanceGuard();
        // A secondary instance signals the primary and shuts down before any host, database or
        // tray is created.
        if (!_guard.IsPrimary)
        {
            SingleInstanceGuard.SignalPrimary();
            Shutdown();
            return;
        }

        AppPaths.EnsureCreated();
        _host = BuildHost();
        _host.Start();
        FileLogger.Info("TaskCatcher started");

        // DB migrate
        using (var db = _host.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext())
            db.Database.Migrate();

        // Settings are loaded once here; this same instance is saved back below on a first run.
        var settingsStore = _host.Services.GetRequiredService<ISettingsStore>();
        var settings = settingsStore.Load();
        // The theme is applied before any window is resolved, so windows open with it.
        _host.Services.GetRequiredService<ThemeService>().Apply(settings.Theme);

        // トレイ
        InitTray();
        // Resolved after InitTray, so notifications raised by the window have a tray icon to
        // appear on.
        _quickEntry = _host.Services.GetRequiredService<QuickEntryWindow>();
        _quickEntry.OpenListRequested += ShowTaskList;
        _quickEntry.OpenSettingsRequested += ShowSettings;

        // ホットキー購読
        var hotkey = _host.Services.GetRequiredService<IHotkeyListener>();
        // Dispatcher.Invoke runs ShowQuickEntry on the UI thread whichever thread raises
        // Triggered.
        hotkey.Triggered += () => Dispatcher.Invoke(ShowQuickEntry);
        hotkey.Apply(SettingsMapper.ToBinding(settings));

        // 2回目起動シグナル
        _guard.SecondInstanceRequested += () => Dispatcher.Invoke(ShowQuickEntry);

        // 自動起動
        if (settings.IsFirstRun)
        {
            // A registration failure is ignored, yet IsFirstRun is still cleared and saved below,
            // so registration is attempted on the first run only.
            try { _host.Services.GetRequiredService<IStartupService>().SetStartup(true); }
            catch { /* 起動は継続 */ }
            settings.IsFirstRun = false;
            settingsStore.Save(settings);
        }

        _host.Services.GetRequiredService<INotificationService>()
            .Info("TaskCatcher が起動しました。ホットキーでクイック登録できます。");
        base.OnStartup(e);
    }

    /// <summary>
    /// Every service is a singleton except the windows and their view models, which are transient
    /// so each scope in ShowTaskList and ShowSettings gets fresh instances.
    /// </summary>
    private IHost BuildHost() =>
        Host.CreateDefaultBuilder()
            .ConfigureServices(services =>
            {
                // A singleton factory lets singleton services depend on it; each CreateDbContext
                // call, as in the migration step, yields a separate context that the caller
                // disposes.
                services.AddDbContextFactory<AppDbContext>(
                    o => o.UseSqlite($"Data Source={AppPaths.DbFile}"),
                    ServiceLifetime.Singleton);

                services.AddSingleton<ISettingsStore>(_ => new JsonSettingsStore(AppPaths.SettingsFile));
                services.AddSingleton<ITaskRepository, TaskRepository>();
                services.AddSingleton<IOwnerRepository, OwnerRepository>();
                services.AddSingleton<IHotkeyListener, GlobalHotkeyListener>();
                services.AddSingleton<ITextCaptureService, ClipboardTextCapture>();
                services.AddSingleton<ICursorLocator, CursorLocator>();
                services.AddSingleton<IStartupService, StartupService>();
                services.AddSingleton<IOutlookSyncService, OutlookSyncService>();
                services.AddSingleton<ICalendarSyncService, GoogleSyncService>();
                services.AddSingleton<IUpdateChecker, HttpUpdateChecker>();
                services.AddSingleton<IDialogService, WpfDialogService>();
                services.AddSingleton<ThemeService>();
                // The accessor reads _trayIcon at each notification rather than at construction,
                // because the host is built before the tray icon exists.
                services.AddSingleton<INotificationService>(_ => new ToastService(() => ((App)Current)._trayIcon));

                // 画面はトレイ生成後に解決するためここでは登録のみ
                services.AddTransient<QuickEntryViewModel>();
                services.AddTransient<QuickEntryWindow>();
                services.AddTransient<TaskListViewModel>();
                services.AddTransient<TaskListWindow>();
                services.AddTransient<GeneralSettingsViewModel>();
                services.AddTransient<AccountViewModel>();
                services.AddTransient<OwnersViewModel>();
                services.AddTransient<AboutViewModel>();
                services.AddTransient<SettingsViewModel>();
                services.AddTransient<SettingsWindow>();
            })
            .Build();

    private void InitTray()
    {
        _trayIcon = new TaskbarIcon { ToolTipText = "TaskCatcher", Icon = LoadTrayIcon() };
        _trayIcon.TrayMouseDoubleClick += (_, _) => ShowQuickEntry();
        // ForceCreate is needed because the icon is created in code rather than declared in XAML,
        // so it would not otherwise appear.
        _trayIcon.ForceCreate(enablesEfficiencyMode: true);

        var menu = new ContextMenu();
        var miQuick = new MenuItem { Header = "クイック登録" };
        miQuick.Click += (_, _) => ShowQuickEntry();
        var miList = new MenuItem { Header = "タスク一覧" };
        miList.Click += (_, _) => ShowTaskList();
        var miSettings = new MenuItem { Header = "設定" };
        miSettings.Click += (_, _) => ShowSettings();
        var miExit = new MenuItem { Header = "終了" };
        miExit.Click += (_, _) =>
        {
            // コンテキストメニューが閉じ切ってから確認する（Shutdown 直前の対話は効かない不具合の回避）。
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Shutdown runs only on Yes; No leaves the application running.
                if (_host!.Services.GetRequiredService<IDialogService>()
                    .Confirm("TaskCatcher を終了しますか？", "終了確認"))
                    Shutdown();
            }), System.Windows.Threading.DispatcherPriority.Background);
        };
        menu.Items.Add(miQuick);
        menu.Items.Add(miList);
        menu.Items.Add(miSettings);
        menu.Items.Add(miExit);
        _trayIcon.ContextMenu = menu;
    }

    /// <summary>
    /// Falls back to the system application icon when the resource stream is null or reading it
    /// throws.
    /// </summary>
    private static Icon LoadTrayIcon()
    {
        try
        {
            var res = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/TaskCatcher.ico"));
            if (res != null) return new Icon(res.Stream);
        }
        catch { /* 標準アイコンにフォールバック */ }
        return SystemIcons.Application;
    }

    /// <summary>
    /// Does nothing until OnStartup has assigned _quickEntry.
    /// </summary>
    private void ShowQuickEntry() => _quickEntry?.ShowForCapture();

    /// <summary>
    /// Non-modal: the scope lives as long as the window and is disposed on Closed, releasing the
    /// transient window and view model; if resolving or showing throws, the scope is disposed at
    /// once and the exception rethrown to the dispatcher handler.
    /// </summary>
    private void ShowTaskList()
    {
        var scope = _host!.Services.CreateScope();
        try
        {
            var window = scope.ServiceProvider.GetRequiredService<TaskListWindow>();
            window.Closed += (_, _) => scope.Dispose();
            window.Show();
        }
        catch
        {
            scope.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Modal: ShowDialog blocks until the settings window closes. The finally block re-reads
    /// settings from the store rather than reusing the startup copy, re-applies theme and hotkey
    /// binding even if the window threw, and disposes the scope last.
    /// </summary>
    private void ShowSettings()
    {
        // キャプチャ中はホットキーを抑止して自己トリガー抑止
        var hotkey = _host!.Services.GetRequiredService<IHotkeyListener>();
        hotkey.Suspend();
        var scope = _host.Services.CreateScope();
        try
        {
            var window = scope.ServiceProvider.GetRequiredService<SettingsWindow>();
            window.ShowDialog();
        }
        finally
        {
            var settings = _host.Services.GetRequiredService<ISettingsStore>().Load();
            _host.Services.GetRequiredService<ThemeService>().Apply(settings.Theme);
            hotkey.Apply(SettingsMapper.ToBinding(settings));
            scope.Dispose();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The hotkey listener is disposed first, inside its own try, so a failure there does not
        // stop tray, guard and host disposal.
        try { _host?.Services.GetRequiredService<IHotkeyListener>().Dispose(); } catch { /* 終了処理は最善努力 */ }
        _trayIcon?.Dispose();
        _guard?.Dispose();
        _host?.Dispose();
        base.OnExit(e);
    }
}
