/*
 * The quick entry's save, defaults and range rules over the real repositories, Outlook service and
 * settings store, and the general settings page's conversions.
 */
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.App.Infrastructure.Sync;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;
using Xunit;

namespace TaskCatcher.Tests;

/// <summary>
/// The view model runs over the real repositories, a real OutlookSyncService reading the workspace
/// settings, and doubles for Google and notifications.
/// </summary>
public class QuickEntryTests : IDisposable
{
    private readonly TempWorkspace _ws = new();
    private readonly NotificationDouble _notify = new();
    private readonly GoogleDouble _google = new();
    private readonly QuickEntryViewModel _vm;
    /// <summary>
    /// Set only when the view model raises Saved, so the tests can tell whether a save completed.
    /// </summary>
    private bool _saved;

    public QuickEntryTests()
    {
        _vm = new QuickEntryViewModel(new TaskRepository(_ws.Factory), new OwnerRepository(_ws.Factory),
            new OutlookSyncService(_ws.Settings), _google, _notify, _ws.Settings, _ws.Factory);
        _vm.Saved += () => _saved = true;
    }

    public void Dispose() => _ws.Dispose();

    /// <summary>
    /// Turns on both Google sync switches so that GoogleDouble records the calls; the Outlook
    /// switches are left as they are.
    /// </summary>
    private void Fill(bool isAllDay)
    {
        _vm.Title = "見積書を送る";
        _vm.Memo = "A社";
        _vm.IsAllDay = isAllDay;
        _vm.FromDate = new DateTime(2026, 12, 18);
        _vm.ToDate = new DateTime(2026, 12, 20);
        _vm.FromTime = "09:00";
        _vm.ToTime = "10:30";
        _vm.SyncGoogleCalendar = true;
        _vm.SyncGoogleTasks = true;
    }

    [Fact]
    public async Task Save_StoresResolvedRangeAndMemo_AndSendsGoogleAnExclusiveAllDayEnd()
    {
        // Loads the owners before saving so that the seed owner (Id 1) is the one selected.
        await _vm.LoadOwnersAsync();
        Fill(isAllDay: true);

        await _vm.SaveCommand.ExecuteAsync(null);

        var task = Assert.Single(await new TaskRepository(_ws.Factory).GetAllAsync());
        Assert.Equal(("見積書を送る", "A社", 1), (task.Title, task.Memo, task.OwnerId));
        // In all-day mode the stored range is whole dates, and the 09:00 and 10:30 times are
        // dropped.
        Assert.Equal((new DateTime(2026, 12, 18), new DateTime(2026, 12, 20)), (task.FromDate, task.ToDate));
        // Google gets the day after ToDate (the 21st) as an exclusive all-day end, while the
        // task's due date stays the stored end, the 20th.
        Assert.Equal(("見積書を送る", new DateTime(2026, 12, 18), new DateTime(2026, 12, 21), true), Assert.Single(_google.Events));
        Assert.Equal(new DateTime(2026, 12, 20), Assert.Single(_google.Tasks).Due);
        Assert.True(_saved);
        Assert.Empty(_notify.Errors);
    }

    [Fact]
    public async Task Save_FailingSyncReports_KeepsTheTask_AndDoesNotRaiseSaved()
    {
        Fill(isAllDay: false);
        // Fail makes AddEventAsync throw, so the calendar step fails after the task has already
        // been stored.
        _google.Fail = true;

        await _vm.SaveCommand.ExecuteAsync(null);

        var task = Assert.Single(await new TaskRepository(_ws.Factory).GetAllAsync());
        // The timed end combines ToDate with ToTime: 20 December plus 10:30.
        Assert.Equal(new DateTime(2026, 12, 20, 10, 30, 0), task.ToDate);
        // The reported error includes the exception's message text.
        Assert.Contains("Google API エラー 500", Assert.Single(_notify.Errors));
        Assert.False(_saved);
    }

    [Fact]
    public void Save_IsDisabledWhileTheTitleIsBlank()
    {
        // A title of only spaces counts as blank, so the command stays disabled.
        _vm.Title = "  ";
        Assert.False(_vm.SaveCommand.CanExecute(null));
        _vm.Title = "x";
        Assert.True(_vm.SaveCommand.CanExecute(null));
    }

    [Fact]
    public async Task ResetForNewCapture_AppliesStoredDefaults_OneLineTitle_AndOwnerWithOrderOne()
    {
        var s = AppSettings.CreateDefault();
        s.Defaults = new DefaultsSettings
        {
            FromDays = 1, ToDays = 3, FromTime = "08:00", ToTime = "17:30", IsAllDay = true,
            SyncOutlook = false, SyncOutlookTodo = false, SyncGoogleCalendar = true, SyncGoogleTasks = true,
        };
        // The defaults are saved to the store first because ResetForNewCapture reads them from
        // there.
        _ws.Settings.Save(s);
        await using (var db = await _ws.Factory.CreateDbContextAsync())
        {
            // An owner with order 0 sorts ahead of the seed and is selected below, so the reset
            // must deliberately pick the owner whose DisplayOrder is 1.
            db.Owners.Add(new Owner { Name = "先頭", DisplayOrder = 0 });
            await db.SaveChangesAsync();
        }
        await _vm.LoadOwnersAsync();
        _vm.SelectedOwnerId = _vm.Owners[0].Id;
        _vm.Memo = "前回";

        // Both CRLF and LF become a single space and the trailing break is dropped:
        // "Call\r\nBob\n" becomes "Call Bob".
        _vm.ResetForNewCapture("Call\r\nBob\n");

        Assert.Equal(("Call Bob", "", 1, 1), (_vm.Title, _vm.Memo, _vm.Importance, _vm.SelectedOwnerId));
        // FromDays 1 and ToDays 3 are counted from today's date.
        Assert.Equal((DateTime.Today.AddDays(1), DateTime.Today.AddDays(3)), (_vm.FromDate, _vm.ToDate));
        // With IsAllDay on, time entry is switched off.
        Assert.Equal(("08:00", "17:30", true, false), (_vm.FromTime, _vm.ToTime, _vm.IsAllDay, _vm.IsTimeEnabled));
        Assert.Equal((false, false, true, true), (_vm.SyncOutlook, _vm.SyncOutlookTodo, _vm.SyncGoogleCalendar, _vm.SyncGoogleTasks));
    }

    [Fact]
    public void EndDateBeforeStart_IsRaisedToTheStart()
    {
        _vm.FromDate = new DateTime(2026, 12, 20);
        // Setting an end before the start pulls the end up to the start date.
        _vm.ToDate = new DateTime(2026, 12, 18);
        Assert.Equal(new DateTime(2026, 12, 20), _vm.ToDate);
    }

    [Fact]
    public async Task AddOwner_TakesTheOrderAfterTheHighest_HiddenOnesIncluded()
    {
        await using (var db = await _ws.Factory.CreateDbContextAsync())
        {
            // The hidden owner's order 5 is the highest, so the new owner gets 6, and the hidden
            // owner still stays out of Owners.
            db.Owners.Add(new Owner { Name = "退職", DisplayOrder = 5, IsDeleted = true });
            await db.SaveChangesAsync();
        }

        await _vm.AddOwnerAsync("田中");

        Assert.Equal(["自分", "田中"], _vm.Owners.Select(o => o.Name));
        Assert.Equal(6, _vm.Owners[1].DisplayOrder);
    }
}

/// <summary>
/// These tests use only the settings view model and an in-memory AppSettings, with no workspace.
/// </summary>
public class GeneralSettingsTests
{
    [Fact]
    public void WriteTo_WritesBackWhatLoadFromRead()
    {
        var s = AppSettings.CreateDefault();
        s.Hotkey = new HotkeySettings { Trigger = "DoubleAlt", Key = "K", Modifiers = ["Shift", "Windows"] };
        s.Defaults = new DefaultsSettings
        {
            FromDays = 2, ToDays = 9, FromTime = "07:30", ToTime = "18:00", IsAllDay = true,
            SyncOutlook = false, SyncOutlookTodo = true, SyncGoogleCalendar = true, SyncGoogleTasks = false,
        };
        s.List = new ListSettings { FilterStartOnByDefault = false, FilterEndOnByDefault = true };
        var vm = new GeneralSettingsViewModel();

        vm.LoadFrom(s);
        var written = new AppSettings();
        // Writing into a blank AppSettings and comparing the serialized JSON checks that every
        // property survives LoadFrom and WriteTo.
        vm.WriteTo(written);

        // The display shows modifiers before the key, joined by " + ", with "Windows" shown as
        // "Win".
        Assert.Equal("Shift + Win + K", vm.HotkeyDisplay);
        Assert.Equal(System.Text.Json.JsonSerializer.Serialize(s), System.Text.Json.JsonSerializer.Serialize(written));
    }

    [Fact]
    public void TurningOneTriggerOn_TurnsTheOthersOff()
    {
        var vm = new GeneralSettingsViewModel();
        // The trigger options exclude each other, and IsCaptureEnabled is true only while
        // IsKeyCombo is on.
        vm.IsDoubleCtrl = true;
        Assert.Equal((false, true, false), (vm.IsKeyCombo, vm.IsDoubleCtrl, vm.IsCaptureEnabled));

        vm.IsKeyCombo = true;
        Assert.Equal((true, false, true), (vm.IsKeyCombo, vm.IsDoubleCtrl, vm.IsCaptureEnabled));
    }

    [Fact]
    public void DayTextsThatAreNotNumbers_LeaveTheStoredValues()
    {
        var s = AppSettings.CreateDefault();
        s.Defaults.FromDays = 2;
        var vm = new GeneralSettingsViewModel();
        vm.LoadFrom(s);
        // Text that does not parse leaves the stored numbers alone: FromDays stays 2 and ToDays
        // keeps its default of 7.
        vm.FromDaysText = "abc";
        vm.ToDaysText = "";

        vm.WriteTo(s);

        Assert.Equal((2, 7), (s.Defaults.FromDays, s.Defaults.ToDays));
    }

    [Fact]
    public void CaptureAndClear_ChangeTheStoredHotkey_AndNoKeyNorModifiersLoadsCtrlAltT()
    {
        var vm = new GeneralSettingsViewModel();
        // A "None" key with Control shows just the modifier.
        vm.SetCapture("None", ["Control"]);
        Assert.Equal("Ctrl", vm.HotkeyDisplay);
        vm.ClearHotkeyCommand.Execute(null);
        Assert.Equal("(なし)", vm.HotkeyDisplay);

        var s = AppSettings.CreateDefault();
        // When the stored hotkey has no key and no modifiers, loading displays Ctrl + Alt + T
        // instead of an empty hotkey.
        s.Hotkey.Key = "";
        s.Hotkey.Modifiers = [];
        vm.LoadFrom(s);
        Assert.Equal("Ctrl + Alt + T", vm.HotkeyDisplay);
    }
}
