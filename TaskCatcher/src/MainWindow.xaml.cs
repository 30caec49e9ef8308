/*
 * Runs a quick-entry window that mostly sits hidden behind a tray icon and turns text selected
 * anywhere into a stored task. A global hotkey sends a simulated Ctrl+C, waits for the clipboard,
 * and opens the window with the copied text as the title. Double-clicking the tray icon opens the
 * window with an empty title. Saving builds a TaskItem from the form and writes it through
 * AppDbContext. It then mirrors the task into Outlook over COM as a to-do item and, if chosen, as
 * a calendar appointment. Closing only hides the window unless the tray menu's exit item set
 * _isExit first.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.EntityFrameworkCore;
using Outlook = Microsoft.Office.Interop.Outlook;
using NHotkey;
using NHotkey.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GregsStack.InputSimulatorStandard;
using GregsStack.InputSimulatorStandard.Native;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;

namespace TaskCatcher;

public partial class MainWindow : Window
{
    /// <summary>
    /// Binds the OLE Automation GetActiveObject export; with PreserveSig false a failing HRESULT is
    /// thrown as an exception, which the GetActiveObject helper below turns into null.
    /// </summary>
    [DllImport("oleaut32.dll", EntryPoint = "GetActiveObject", PreserveSig = false)]
    private static extern void NativeGetActiveObject(ref Guid rclsid, IntPtr pReserved, [MarshalAs(UnmanagedType.Interface)] out object ppunk);

    /// <summary>
    /// Tracks at most one list window; opening a new list closes the previous one, and saving or
    /// cancelling closes it and clears the field.
    /// </summary>
    private TaskListWindow? _currentListWindow;
    /// <summary>
    /// Created in InitializeNotifyIcon and disposed only on a real exit in OnClosing.
    /// </summary>
    private System.Windows.Forms.NotifyIcon? _notifyIcon;
    /// <summary>
    /// Set only by the tray menu's exit item; while it is false, OnClosing cancels the close and
    /// hides the window, so the process keeps running in the tray.
    /// </summary>
    private bool _isExit = false;

    public MainWindow()
    {
        InitializeComponent();

        // When the flag is set, Upgrade brings in user settings kept from a previous version;
        // clearing and saving the flag makes this happen once.
        if (Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }

        // The database and its tables must exist before LoadOwners queries Owners below; when
        // EnsureCreated builds the schema it also inserts the seeded owner with DisplayOrder 1.
        using (var context = new AppDbContext())
        {
            context.Database.EnsureCreated();
        }

        InitializeTimeCombos();
        ApplySettings();
        RegisterHotkey();
        LoadOwners();
        InitializeNotifyIcon();

        // These times are set only once; ApplySettings runs on every show and resets the dates and
        // the all-day flag, but it leaves these times as the user last left them.
        FromTimeCombo.Text = "09:00";
        ToTimeCombo.Text = "10:00";
    }

    private void InitializeTimeCombos()
    {
        var times = new List<string>();
        // Builds 48 half-hour entries from 00:00 to 23:30 and shares the list between both combos;
        // text typed outside the list is still read by ParseOutlookStyleTime at save.
        for (int h = 0; h < 24; h++)
        {
            times.Add($"{h:00}:00");
            times.Add($"{h:00}:30");
        }
        FromTimeCombo.ItemsSource = times;
        ToTimeCombo.ItemsSource = times;
    }

    private void ApplySettings()
    {
        // 1. 保存された日数を読み込む
        int fromDays = Properties.Settings.Default.DefaultFromDays;
        // Stored offsets are counted from today, so DefaultFromDays 0 and DefaultToDays 1 give
        // today and tomorrow; because ShowTaskWindow calls this method, dates edited earlier are
        // reset on each show.
        int toDays = Properties.Settings.Default.DefaultToDays;

        // 2. 日付を計算して反映
        FromDatePicker.SelectedDate = DateTime.Today.AddDays(fromDays);
        ToDatePicker.SelectedDate = DateTime.Today.AddDays(toDays);
        // 終日チェックの反映とUIの制御
        bool isAllDay = Properties.Settings.Default.IsAllDayDefault;
        IsAllDayCheck.IsChecked = isAllDay;
        // Keeps the time combos in step with the all-day flag, as IsAllDayCheck_Changed does,
        // because GetDateTimeFromUI ignores the time text for all-day saves.
        if (FromTimeCombo != null) FromTimeCombo.IsEnabled = !isAllDay;
        if (ToTimeCombo != null) ToTimeCombo.IsEnabled = !isAllDay;


        // Outlook同期のデフォルト値
        SyncOutlookCheck.IsChecked = Properties.Settings.Default.SyncOutlookDefault;

    }


    private void RegisterHotkey()
    {
        int keyCode = Properties.Settings.Default.HotkeyKey;
        int modifiers = Properties.Settings.Default.HotkeyModifiers;

        // The stored integers are cast straight to WPF Key and ModifierKeys; both zero means
        // nothing was configured, so Alt+Shift+D is used instead.
        System.Windows.Input.Key key = (System.Windows.Input.Key)keyCode;
        System.Windows.Input.ModifierKeys mods = (System.Windows.Input.ModifierKeys)modifiers;

        if (key == System.Windows.Input.Key.None && mods == System.Windows.Input.ModifierKeys.None)
        {
            key = System.Windows.Input.Key.D;
            mods = System.Windows.Input.ModifierKeys.Alt | System.Windows.Input.ModifierKeys.Shift;
        }

        try
        {
            // AddOrReplace under this fixed name replaces the earlier registration, so calling it
            // again after the settings dialog swaps the hotkey rather than adding a second one; a
            // failure only shows a message.
            NHotkey.Wpf.HotkeyManager.Current.AddOrReplace("RegisterHotKey", key, mods, OnHotkeyPressed);
        }
        catch
        {
            System.Windows.MessageBox.Show("ホットキーの登録に失敗しました。");
        }
    }

    /// <summary>
    /// async void because it is an event handler; each await resumes on the UI thread, so the
    /// clipboard calls stay on the window's thread.
    /// </summary>
    private async void OnHotkeyPressed(object? sender, NHotkey.HotkeyEventArgs e)
    {
        e.Handled = true;

        // ① ホットキー（Alt+Shift+D）が押された瞬間にコピーを開始せず、
        // ユーザーが離す（後追いで押し込む）のを少し待ちます
        await Task.Delay(300); // ★300ms待つ (これでキーの多重入力事故を防ぐ)

        // ② クリップボードを完全に空にする
        Clipboard.Clear();

        // ③ InputSimulatorで Ctrl+C を送信
        var sim = new InputSimulator();
        // Ctrl+C goes to whichever window has focus; because the clipboard was cleared first, any
        // text found afterwards comes from this copy.
        sim.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_C);

        // ④ コピー完了を待つ
        await Task.Delay(50);

        // ⑤ クリップボードを読み取る
        string selectedText = "";
        // Polls up to 10 times at 50 ms steps and gives up about 550 ms after the keystroke; if no
        // text arrives, the window opens with an empty title.
        for (int i = 0; i < 10; i++)
        {
            if (Clipboard.ContainsText())
            {
                selectedText = Clipboard.GetText();
                break;
            }
            await Task.Delay(50);
        }

        ShowTaskWindow(selectedText);
    }

    private void ShowTaskWindow(string text)
    {
        ApplySettings();

        if (!string.IsNullOrEmpty(text))
        {
            // Line breaks become spaces so a multi-line selection fits the single-line title; for
            // example "Call\r\nvendor\n" becomes "Call vendor " and then "Call vendor" after Trim.
            string cleanedText = text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
            TitleTextBox.Text = cleanedText;
        }
        else
        {
            TitleTextBox.Text = "";
        }

        this.Show();

        if (this.WindowState == WindowState.Minimized)
        {
            this.WindowState = WindowState.Normal;
        }

        this.Activate();
        // Switching Topmost on and off again raises the window above other applications without
        // leaving it pinned on top.
        this.Topmost = true;
        this.Topmost = false;

        TitleTextBox.Focus();
        // Puts the caret after the copied text so the user can add to it without reselecting.
        TitleTextBox.Select(TitleTextBox.Text.Length, 0);
    }

    // 終日チェックが変更されたらUIを更新
    private void IsAllDayCheck_Changed(object sender, RoutedEventArgs e)
    {
        bool isAllDay = IsAllDayCheck.IsChecked ?? false;
        if (FromTimeCombo != null) FromTimeCombo.IsEnabled = !isAllDay;
        if (ToTimeCombo != null) ToTimeCombo.IsEnabled = !isAllDay;
    }

    // 3桁・4桁入力を解析するメソッド
    private TimeSpan ParseOutlookStyleTime(string input)
    {
        // Blank input maps to 00:00, and every failure path below also returns TimeSpan.Zero, so a
        // bad entry saves as midnight instead of raising an error.
        if (string.IsNullOrWhiteSpace(input))
        {
            return TimeSpan.Zero;
        }

        // 数字以外を除去
        var digits = System.Text.RegularExpressions.Regex.Replace(input, @"[^0-9]", "");

        int hour = 0;
        int minute = 0;

        try
        {
            // Separators are already stripped here, so "10:30" arrives as "1030" and becomes
            // 10:30.
            if (digits.Length >= 4)
            {
                // 4桁以上: 最初の4桁を使用 (例: 10009 -> 1000)
                var fourDigits = int.Parse(digits.Substring(0, 4));
                // Integer division splits HHMM, so 1745 gives 17 and 45; 2599 gives hour 25, which
                // the range check below turns into Zero.
                hour = fourDigits / 100;
                minute = fourDigits % 100;
            }
            else if (digits.Length == 3)
            {
                // 3桁: HMM (例: 925 -> 9:25)
                int threeDigits = int.Parse(digits);
                hour = threeDigits / 100;
                minute = threeDigits % 100;
            }
            else if (digits.Length == 1 || digits.Length == 2)
            {
                // 1~2桁: H (例: 9 -> 9:00, 10 -> 10:00)
                hour = int.Parse(digits);
                // 分は0のまま
            }
            else
            {
                // Reached only when no digits remain, as with the input "abc".
                return TimeSpan.Zero; // 時刻解析失敗
            }

            // 妥当性チェック
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
            {
                return TimeSpan.Zero;
            }

            return new TimeSpan(hour, minute, 0);
        }
        catch
        {
            return TimeSpan.Zero;
        }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        bool isAllDay = IsAllDayCheck.IsChecked ?? false;

        // Both dates go through GetDateTimeFromUI, so an unpicked date stays null and an all-day
        // date stores midnight; the cast truncates the slider value to an int.
        var task = new TaskItem
        {
            Title = TitleTextBox.Text,
            FromDate = GetDateTimeFromUI(FromDatePicker.SelectedDate, FromTimeCombo.Text, isAllDay),
            ToDate = GetDateTimeFromUI(ToDatePicker.SelectedDate, ToTimeCombo.Text, isAllDay),
            OwnerId = (int?)OwnerComboBox.SelectedValue,
            Importance = (int)ImportanceSlider.Value,
            CreatedAt = DateTime.Now,
            UpdatedAt = DateTime.Now
        };

        // The database row is written first; the inner catch only reports Outlook errors, so a
        // task that is already saved stays saved when the Outlook step fails.
        try
        {
            using (var context = new AppDbContext())
            {
                context.Tasks.Add(task);
                context.SaveChanges();
            }

            // --- ★Outlook連携処理 ---
            try
            {
                // 1. 実行中のOutlookがあれば接続し、なければ起動（CreateInstance）
                Outlook.Application? outlookApp;
                try
                {
                    // Attaching to a running Outlook is tried first; any failure yields null, and
                    // the code falls through to starting a new instance.
                    outlookApp = (Outlook.Application?)GetActiveObject("Outlook.Application");
                }
                catch
                {
                    outlookApp = null;
                }

                if (outlookApp == null)
                {
                    // 起動していない場合
                    Type? outlookType = Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
                    outlookApp = (Outlook.Application)Activator.CreateInstance(outlookType!)!;
                }

                // 2. UIで入力された日付を取得
                DateTime start = task.FromDate ?? DateTime.Today;
                // Null dates fall back to today at midnight for the Outlook items only; the
                // database row keeps null.
                DateTime end = task.ToDate ?? DateTime.Today;

                // 担当者名をコンボボックスから取得
                string ownerName = this.OwnerComboBox.Text;
                string body = $"担当: {ownerName}\n重要度: {task.Importance}\n(TaskCatcherから登録)";

                // --- A. 予定表(カレンダー)への登録 (チェックボックスがONの時) ---
                if (SyncOutlookCheck.IsChecked == true)
                {
                    Outlook.AppointmentItem appointmentItem = (Outlook.AppointmentItem)outlookApp.CreateItem(Outlook.OlItemType.olAppointmentItem);

                    string subject = task.Title;

                    appointmentItem.Subject = subject;
                    appointmentItem.AllDayEvent = isAllDay;

                    if (isAllDay)
                    {
                        // 終日: 時刻を00:00にして設定
                        appointmentItem.Start = start.Date;
                        appointmentItem.End = end.Date.AddDays(1); // Outlook終日は翌日0時まで
                    }
                    else
                    {
                        // 時刻指定あり
                        appointmentItem.Start = start;
                        appointmentItem.End = end;
                    }

                    appointmentItem.Body = body;
                    appointmentItem.Save();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(appointmentItem);
                }

                // --- B. TODOリストへの登録 (常に実行) ---
                // ここで「別のアイテム」として CreateItem する
                Outlook.TaskItem todoItem = (Outlook.TaskItem)outlookApp.CreateItem(Outlook.OlItemType.olTaskItem);

                todoItem.Subject = task.Title;
                todoItem.StartDate = start;
                todoItem.DueDate = end;
                todoItem.Body = body;

                // 重要度設定
                if (task.Importance >= 8)
                {
                    // Slider values map to three levels: 8 and above is high, 3 and below is low,
                    // and 4 to 7 is normal, so 5 gives normal.
                    todoItem.Importance = Outlook.OlImportance.olImportanceHigh;
                }
                else if (task.Importance <= 3)
                {
                    todoItem.Importance = Outlook.OlImportance.olImportanceLow;
                }
                else
                {
                    todoItem.Importance = Outlook.OlImportance.olImportanceNormal;
                }

                todoItem.Save();

                // 一時インスタンスの解放
                System.Runtime.InteropServices.Marshal.ReleaseComObject(todoItem);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookApp);
            }
            catch (Exception outlookEx)
            {
                System.Windows.MessageBox.Show($"Outlook連携エラー: {outlookEx.Message}");
            }
            // --- ★Outlook連携処理ここまで ---

            System.Windows.MessageBox.Show("タスクを保存しました！");

            // After a successful save, any open list window is closed and forgotten, and the entry
            // window hides to the tray; the empty catch ignores any exception from Close.
            if (_currentListWindow != null)
            {
                try { _currentListWindow.Close(); } catch { }
                _currentListWindow = null;
            }
            this.Hide();
        }
        catch (Exception ex)
        {
            // Reached when the database save fails; the window is not hidden, so the typed input
            // stays available for another try.
            System.Windows.MessageBox.Show($"保存エラー: {ex.Message}");
        }
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        var settingsWin = new SettingsWindow();
        // ShowDialog blocks until the settings window closes, so the reloads below of defaults,
        // hotkey and owner list see the saved values.
        settingsWin.ShowDialog();
        ApplySettings();
        RegisterHotkey();
        LoadOwners();
    }

    private void ListButton_Click(object sender, RoutedEventArgs e)
    {
        // Only one list window is kept: the previous one is closed before a fresh instance
        // replaces the reference.
        if (_currentListWindow != null)
        {
            try { _currentListWindow.Close(); } catch { }
        }

        _currentListWindow = new TaskListWindow();
        _currentListWindow.Show();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentListWindow != null)
        {
            try { _currentListWindow.Close(); } catch { }
            _currentListWindow = null;
        }
        this.Hide();
    }

    private void LoadOwners()
    {
        using (var context = new AppDbContext())
        {
            // Owners marked IsDeleted stay in the table but are left out of the picker.
            var owners = context.Owners
                .Where(o => !o.IsDeleted)
                .OrderBy(o => o.DisplayOrder)
                .ToList();

            OwnerComboBox.ItemsSource = owners;

            // Preselects the owner with DisplayOrder 1, which is the seeded owner on a new
            // database; if there is none, the first listed owner is chosen, and with no owners
            // nothing is selected.
            var defaultOwner = owners.FirstOrDefault(o => o.DisplayOrder == 1);
            if (defaultOwner != null)
            {
                OwnerComboBox.SelectedValue = defaultOwner.Id;
            }
            else if (owners.Count > 0)
            {
                OwnerComboBox.SelectedIndex = 0;
            }
        }
    }

    private void InitializeNotifyIcon()
    {
        _notifyIcon = new System.Windows.Forms.NotifyIcon();
        var iconLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
        // The tray shows the icon associated with the running assembly's file.
        _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(iconLocation);
        _notifyIcon.Visible = true;
        _notifyIcon.Text = "TaskCatcher";

        // Unlike the hotkey, this opens the window with an empty title and performs no clipboard
        // copy.
        _notifyIcon.DoubleClick += (s, e) => ShowTaskWindow("");

        var contextMenu = new System.Windows.Forms.ContextMenuStrip();
        var exitItem = new System.Windows.Forms.ToolStripMenuItem("終了");
        // _isExit must be set before Close; otherwise OnClosing would cancel the close and only
        // hide the window.
        exitItem.Click += (s, e) => { _isExit = true; this.Close(); };
        contextMenu.Items.Add(exitItem);
        _notifyIcon.ContextMenuStrip = contextMenu;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_isExit)
        {
            e.Cancel = true;
            this.Hide();
        }
        else
        {
            _notifyIcon?.Dispose();
            base.OnClosing(e);
        }
    }


    // 実行中のCOMオブジェクト取得用ヘルパーメソッド
    private object? GetActiveObject(string progId)
    {
        Guid clsid;
        try
        {
            // An unregistered ProgID gives null here, and the method then returns null.
            Type? appType = Type.GetTypeFromProgID(progId);
            if (appType == null) return null;
            clsid = appType.GUID;
        }
        catch { return null; }

        try
        {
            object? obj;
            // Errors from the native call arrive as exceptions and map to null, which
            // SaveButton_Click treats as a signal to start a new instance.
            NativeGetActiveObject(ref clsid, IntPtr.Zero, out obj);
            return obj;
        }
        catch { return null; }
    }




    // ヘルパー関数
    private DateTime? GetDateTimeFromUI(DateTime? date, string timeStr, bool isAllDay)
    {
        if (date == null) return null;

        // 終日の場合は、既に 00:00:00 になっているので、
        // そのまま返して「時刻処理（上書き）」を走らせない
        if (isAllDay) return date.Value.Date;

        TimeSpan timeSpan = ParseOutlookStyleTime(timeStr);

        // Adds the parsed time to the picked day at midnight, so "930" gives 9:30 that day;
        // unparseable text adds zero and gives midnight.
        return date.Value.Date + timeSpan;
    }
}
