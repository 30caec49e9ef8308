/*
 * The view model behind the quick-entry form: it holds one task's editable fields, keeps the date
 * and time range consistent as they change, and on save stores the task locally before optionally
 * pushing it to Outlook and Google. LoadOwnersAsync fills Owners, which ResetForNewCapture and
 * SaveAsync both read, so it should run before a capture is reset. Each capture starts from
 * ResetForNewCapture, which applies the stored defaults and turns the captured text into a
 * one-line title.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.App.Services;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;
using Microsoft.EntityFrameworkCore;

namespace TaskCatcher.App.Presentation.ViewModels;

public partial class QuickEntryViewModel : ObservableObject
{
    private readonly ITaskRepository _tasks;
    private readonly IOwnerRepository _owners;
    private readonly IOutlookSyncService _outlook;
    private readonly ICalendarSyncService _google;
    private readonly INotificationService _notify;
    private readonly ISettingsStore _settings;
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public event Action? Saved;

    public bool IsTimeEnabled => !IsAllDay;
    public ObservableCollection<string> TimeOptions { get; } = new();
    public ObservableCollection<Owner> Owners { get; } = new();

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] private string _title = "";
    [ObservableProperty] private string _memo = "";
    [ObservableProperty] private int _importance = Priority.Default;
    [ObservableProperty] private bool _isAllDay;
    [ObservableProperty] private DateTime _fromDate = DateTime.Today;
    [ObservableProperty] private DateTime _toDate = DateTime.Today;
    [ObservableProperty] private string _fromTime = "09:00";
    [ObservableProperty] private string _toTime = "10:00";
    [ObservableProperty] private int? _selectedOwnerId;
    [ObservableProperty] private bool _syncOutlook;
    [ObservableProperty] private bool _syncOutlookTodo;
    [ObservableProperty] private bool _syncGoogleCalendar;
    [ObservableProperty] private bool _syncGoogleTasks;

    /// <summary>
    /// Re-entry guard: Validate assigns the four range properties, whose change hooks call Validate
    /// again, so without this flag each normalization would recurse.
    /// </summary>
    private bool _validating;

    public QuickEntryViewModel(ITaskRepository tasks, IOwnerRepository owners, IOutlookSyncService outlook,
        ICalendarSyncService google, INotificationService notify, ISettingsStore settings,
        IDbContextFactory<AppDbContext> dbFactory)
    {
        _tasks = tasks; _owners = owners; _outlook = outlook; _google = google; _notify = notify;
        _settings = settings; _dbFactory = dbFactory;
        // Fills 48 half-hour choices, from "00:00" through "23:30".
        for (int h = 0; h < 24; h++)
        {
            TimeOptions.Add($"{h:00}:00");
            TimeOptions.Add($"{h:00}:30");
        }
    }

    partial void OnIsAllDayChanged(bool value)
    {
        OnPropertyChanged(nameof(IsTimeEnabled));
        Validate();
    }
    partial void OnFromDateChanged(DateTime value) => Validate();
    partial void OnToDateChanged(DateTime value) => Validate();
    partial void OnFromTimeChanged(string value) => Validate();
    partial void OnToTimeChanged(string value) => Validate();

    private void Validate()
    {
        if (_validating) return;
        _validating = true;
        // The normalizer also gets IsAllDay, so toggling all-day can change the dates and times as
        // well.
        var (fd, td, ft, tt) = DateRangeValidator.Normalize(FromDate, ToDate, FromTime, ToTime, IsAllDay);
        ToDate = td; ToTime = tt; FromDate = fd; FromTime = ft;
        _validating = false;
    }

    public async Task LoadOwnersAsync()
    {
        var list = await _owners.GetActiveOrderedAsync();
        Owners.Clear();
        foreach (var o in list) Owners.Add(o);
        // The owner with DisplayOrder 1 is the default; otherwise the first in the returned order
        // is used. An empty list leaves SelectedOwnerId null.
        var def = list.FirstOrDefault(o => o.DisplayOrder == 1) ?? list.FirstOrDefault();
        SelectedOwnerId = def?.Id;
    }

    public void ApplyDefaults()
    {
        var d = _settings.Current.Defaults;
        FromDate = DateTime.Today.AddDays(d.FromDays);
        ToDate = DateTime.Today.AddDays(d.ToDays);
        // Empty stored times fall back to the same values as the field initializers.
        FromTime = string.IsNullOrEmpty(d.FromTime) ? "09:00" : d.FromTime;
        ToTime = string.IsNullOrEmpty(d.ToTime) ? "10:00" : d.ToTime;
        IsAllDay = d.IsAllDay;
        SyncOutlook = d.SyncOutlook;
        SyncOutlookTodo = d.SyncOutlookTodo;
        SyncGoogleCalendar = d.SyncGoogleCalendar;
        SyncGoogleTasks = d.SyncGoogleTasks;
    }

    public void ResetForNewCapture(string capturedText)
    {
        ApplyDefaults();
        Importance = Priority.Default;
        Memo = "";
        if (Owners.Count > 0)
        {
            // Same default rule as LoadOwnersAsync; with no owners loaded, the previous selection
            // is kept.
            var def = Owners.FirstOrDefault(o => o.DisplayOrder == 1) ?? Owners.First();
            SelectedOwnerId = def.Id;
        }
        // Every \r\n, lone \r or \n becomes one space before trimming, so "Call\r\nBob\n" becomes
        // "Call Bob". Setting Title re-evaluates whether SaveCommand can run.
        Title = string.IsNullOrEmpty(capturedText) ? "" : Regex.Replace(capturedText, @"\r\n?|\n", " ").Trim();
    }

    private bool CanSave() => !string.IsNullOrWhiteSpace(Title);

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        var draft = new TaskDraft(Title, Memo, FromDate, ToDate, FromTime, ToTime, IsAllDay, SelectedOwnerId, Importance);
        var item = TaskDraftAssembler.ToTaskItem(draft, DateTime.Now);
        // Falls back to a fixed label when no owner matches, including when SelectedOwnerId is
        // null.
        var ownerName = Owners.FirstOrDefault(o => o.Id == SelectedOwnerId)?.Name ?? "未設定";
        try
        {
            // The local save comes first, so if it throws no sync runs. If a later sync throws,
            // the local task stays saved, the error is reported and Saved is not raised.
            await _tasks.AddAsync(item);
            if (SyncOutlook) _outlook.AddAppointment(item, ownerName);
            if (SyncOutlookTodo) _outlook.AddTask(item, ownerName);
            if (SyncGoogleCalendar || SyncGoogleTasks)
            {
                var body = SyncBodyBuilder.BuildGoogleBody(ownerName, Importance, Memo);
                var (s, e) = TaskDraftAssembler.ResolveRange(draft);
                // Google Calendar treats an all-day event's end date as exclusive, so an all-day
                // task ending on the 5th is sent with an end on the 6th; timed events use e
                // unchanged.
                if (SyncGoogleCalendar) { var gend = IsAllDay ? e.AddDays(1) : e; await _google.AddEventAsync(Title, body, s, gend, IsAllDay); }
                // Google Tasks gets only the resolved end as its due value.
                if (SyncGoogleTasks) await _google.AddTaskAsync(Title, body, e);
            }
            _notify.Info("タスクを登録しました");
            Saved?.Invoke();
        }
        catch (Exception ex)
        {
            FileLogger.Error("QuickEntryViewModel.Save failed", ex);
            _notify.Error("登録に失敗しました: " + ex.Message);
        }
    }

    public async Task AddOwnerAsync(string name)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // The new owner goes one past the highest DisplayOrder, counting deleted rows, so the very
        // first owner gets 1 and becomes the default.
        var nextOrder = db.Owners.Any() ? db.Owners.Max(o => o.DisplayOrder) : 0;
        db.Owners.Add(new Owner { Name = name, DisplayOrder = nextOrder + 1, IsDeleted = false });
        await db.SaveChangesAsync();
        // Reloading also resets SelectedOwnerId to the default owner.
        await LoadOwnersAsync();
    }
}
