/*
 * Shows every stored task in a sorted, filtered WPF collection view over entities tracked by one
 * database context that lives as long as this view model. TaskListFilter holds the row test and
 * due classification, and the view's filter calls it with the current toggles and search text on
 * every refresh. Grid edits stay in the context until SaveChanges, while cleanup and delete remove
 * rows and save at once, and each change refreshes the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;

namespace TaskCatcher.App.Presentation.ViewModels;

public static class TaskListFilter
{
    /// <summary>
    /// Each enabled test must hold: with filterStart, FromDate must exist and be on or before
    /// today; with filterEnd, ToDate must exist and be on or after today. Times are dropped by
    /// .Date, so a task ending today at any hour still passes.
    /// </summary>
    public static bool Matches(TaskItem t, DateTime today, bool filterStart, bool filterEnd, string? search)
    {
        if (filterStart)
        {
            var from = t.FromDate;
            if (from == null || from.Value.Date > today) return false;
        }
        if (filterEnd)
        {
            var to = t.ToDate;
            if (to == null || to.Value.Date < today) return false;
        }
        // A blank search applies no text test; a null Title or Memo counts as no match, and the
        // search text is trimmed first.
        if (!string.IsNullOrWhiteSpace(search))
        {
            var kw = search.Trim();
            var hit = (t.Title?.Contains(kw, StringComparison.OrdinalIgnoreCase) ?? false) ||
                      (t.Memo?.Contains(kw, StringComparison.OrdinalIgnoreCase) ?? false);
            if (!hit) return false;
        }
        return true;
    }

    /// <summary>
    /// Dates only: a ToDate of yesterday is Overdue, today at any hour is Today, later is Upcoming,
    /// and null is None.
    /// </summary>
    public static DueStatus Classify(DateTime? toDate, DateTime today)
    {
        if (toDate == null) return DueStatus.None;
        var d = toDate.Value.Date;
        if (d < today) return DueStatus.Overdue;
        if (d == today) return DueStatus.Today;
        return DueStatus.Upcoming;
    }
}

public partial class TaskListViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Created in the constructor and disposed in Dispose; keeping it alive lets its Local
    /// collection back the view and record grid edits.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly IOwnerRepository _ownerRepo;
    private readonly INotificationService _notify;
    private readonly IDialogService _dialog;

    public event Action? CloseRequested;

    public ObservableCollection<Owner> AllOwners { get; } = new();

    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private ICollectionView? _tasks;

    [ObservableProperty] private bool _filterStart;
    [ObservableProperty] private bool _filterEnd;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DeleteSelectedCommand))] private TaskItem? _selectedTask;

    partial void OnSearchTextChanged(string value) { Tasks?.Refresh(); }
    partial void OnFilterStartChanged(bool value) { Tasks?.Refresh(); }
    partial void OnFilterEndChanged(bool value) { Tasks?.Refresh(); }

    public TaskListViewModel(
        IDbContextFactory<AppDbContext> dbFactory,
        IOwnerRepository ownerRepo,
        INotificationService notify,
        IDialogService dialog,
        ISettingsStore settings)
    {
        _db = dbFactory.CreateDbContext();
        _ownerRepo = ownerRepo;
        _notify = notify;
        _dialog = dialog;

        // 初期値は設定値から読む
        var list = settings.Current.List;
        // Backing fields are set directly, so no change handler runs, and Tasks is still null
        // here.
        _filterStart = list.FilterStartOnByDefault;
        _filterEnd = list.FilterEndOnByDefault;
    }

    public void RefreshView()
    {
        Tasks?.Refresh();
    }

    [RelayCommand]
    private void Load()
    {
        var owners = _ownerRepo.GetAllOrderedAsync().GetAwaiter().GetResult();
        AllOwners.Clear();
        foreach (var o in owners) AllOwners.Add(o);

        _db.Tasks.Load();
        // The view wraps Local's observable collection, so entities deleted and saved through this
        // context also leave the list.
        var view = CollectionViewSource.GetDefaultView(_db.Tasks.Local.ToObservableCollection());
        view.SortDescriptions.Clear();
        // Latest ToDate first, then latest FromDate, then lowest Id to order ties.
        view.SortDescriptions.Add(new SortDescription(nameof(TaskItem.ToDate), ListSortDirection.Descending));
        view.SortDescriptions.Add(new SortDescription(nameof(TaskItem.FromDate), ListSortDirection.Descending));
        view.SortDescriptions.Add(new SortDescription(nameof(TaskItem.Id), ListSortDirection.Ascending));
        // The filter reads FilterStart, FilterEnd, SearchText and DateTime.Today on each run, so
        // their change handlers only need Refresh.
        view.Filter = o =>
        {
            if (o is not TaskItem t) return false;
            return TaskListFilter.Matches(t, DateTime.Today, FilterStart, FilterEnd, SearchText);
        };
        Tasks = view;
    }

    [RelayCommand]
    private void SaveChanges()
    {
        try
        {
            // UI はローカル時刻で編集されるため、ここでは UTC 変換せずそのまま保存する。
            foreach (var entry in _db.ChangeTracker.Entries<TaskItem>())
            {
                if (entry.State == EntityState.Modified)
                {
                    entry.Entity.UpdatedAt = DateTime.Now;
                }
            }
            _db.SaveChanges();
            Tasks?.Refresh();
            _notify.Info("変更を保存しました");
        }
        catch (Exception ex)
        {
            _notify.Error($"保存エラー: {ex.Message}");
        }
    }

    [RelayCommand]
    private void Cleanup()
    {
        // The border is midnight one calendar month before today, and only tasks with a ToDate
        // strictly earlier are removed; for example, with today the 20th, a task ending on the
        // 19th of last month goes and one ending on the 20th stays.
        var border = DateTime.Today.AddMonths(-1);
        if (!_dialog.Confirm(
                $"終了日が「{border:yyyy/MM/dd}」より前のタスクをまとめて物理削除しますか?\n(この操作は取り消せません)",
                "過去データの整理"))
        {
            return;
        }

        try
        {
            var target = _db.Tasks.Where(t => t.ToDate != null && t.ToDate < border).ToList();
            if (target.Count == 0)
            {
                _dialog.Show("削除対象のデータはありませんでした。", "完了");
                return;
            }

            _db.Tasks.RemoveRange(target);
            _db.SaveChanges();
            Tasks?.Refresh();
            _notify.Info($"{target.Count} 件のデータを削除しました。");
        }
        catch (Exception ex)
        {
            _notify.Error($"整理エラー: {ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(CanDeleteSelected))]
    private void DeleteSelected(IList? selectedItems)
    {
        // A non-null list wins even with no tasks in it, which then returns without asking; only a
        // null list falls back to SelectedTask.
        var items = selectedItems?.OfType<TaskItem>().ToList() ?? (SelectedTask == null ? new List<TaskItem>() : new List<TaskItem> { SelectedTask });
        if (items.Count == 0) return;
        if (!_dialog.Confirm($"選択した {items.Count} 件のタスクを削除しますか？\nこの操作は取り消せません。", "削除の確認"))
        {
            return;
        }
        try
        {
            _db.Tasks.RemoveRange(items);
            _db.SaveChanges();
            Tasks?.Refresh();
            _notify.Info($"{items.Count} 件のタスクを削除しました");
        }
        catch (Exception ex)
        {
            _notify.Error($"削除エラー: {ex.Message}");
        }
    }

    /// <summary>
    /// Enablement depends on SelectedTask alone and is re-queried whenever it changes through
    /// NotifyCanExecuteChangedFor.
    /// </summary>
    private bool CanDeleteSelected(IList? selectedItems)
    {
        return SelectedTask != null;
    }

    [RelayCommand]
    private void Close()
    {
        CloseRequested?.Invoke();
    }

    public void Dispose()
    {
        _db.Dispose();
    }
}
