/*
 * Keeps one database context for its whole lifetime and loads owners sorted by display order into
 * that context's local tracked set. That set is exposed both as a collection and as a filtered
 * view for the screen. Additions, edits and removals stay tracked in the context until SaveChanges
 * writes them or Reload discards them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using TaskCatcher.App.Infrastructure.Data;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;

namespace TaskCatcher.App.Presentation.ViewModels;

public partial class OwnersViewModel : ObservableObject, IDisposable
{
    private readonly AppDbContext _db;
    private readonly IDialogService _dialog;

    [ObservableProperty]
    private ObservableCollection<Owner> _owners = [];

    [ObservableProperty]
    private ICollectionView? _ownersView;

    [ObservableProperty]
    private bool _showDeleted;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteSelectedCommand))]
    private Owner? _selectedOwner;

    public OwnersViewModel(IDbContextFactory<AppDbContext> dbFactory, IDialogService dialog)
    {
        // The context created here lives as long as this view model and is released only in
        // Dispose.
        _db = dbFactory.CreateDbContext();
        _dialog = dialog;
        LoadOwners();
    }

    private void LoadOwners()
    {
        _db.Owners.OrderBy(o => o.DisplayOrder).Load();
        // The collection is bound to the context's local entities, so removing an item from it
        // marks that owner for deletion on the next save.
        Owners = _db.Owners.Local.ToObservableCollection();
        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(Owners);
        view.Filter = OwnerFilter;
        OwnersView = view;
    }

    private bool OwnerFilter(object item)
    {
        if (ShowDeleted)
        {
            return true;
        }
        return item is Owner owner && !owner.IsDeleted;
    }

    partial void OnShowDeletedChanged(bool value)
    {
        // The view does not re-run its filter by itself, so toggling the flag refreshes it.
        OwnersView?.Refresh();
    }

    public void InitializeNewOwner(Owner newOwner)
    {
        if (newOwner is null)
        {
            return;
        }
        // Local includes hidden and unsaved owners, so with orders 1, 2 and 5 the new owner gets
        // 6, and with none it gets 1.
        var maxOrder = _db.Owners.Local.Any()
            ? _db.Owners.Local.Max(o => o.DisplayOrder)
            : 0;
        newOwner.DisplayOrder = maxOrder + 1;
        newOwner.IsDeleted = false;
    }

    [RelayCommand(CanExecute = nameof(CanDeleteSelected))]
    private void DeleteSelected()
    {
        var owner = SelectedOwner;
        if (owner is null)
        {
            return;
        }
        // Only owners with a positive Id are checked against tasks; any others are removed without
        // a query.
        if (owner.Id > 0)
        {
            var inUse = _db.Tasks.Any(t => t.OwnerId == owner.Id);
            if (inUse)
            {
                _dialog.Show(
                    "この担当者は既存タスクで使用されているため、完全削除できません。\n「非表示」にチェックすると、履歴を残したままクイック登録の候補から隠せます。",
                    "完全削除できません");
                return;
            }
        }
        Owners.Remove(owner);
    }

    private bool CanDeleteSelected() => SelectedOwner is not null;

    public void SaveChanges()
    {
        _db.SaveChanges();
    }

    public void Reload()
    {
        // Clearing the tracker drops unsaved changes so the load reads rows afresh, and a new
        // collection and view replace the old ones.
        _db.ChangeTracker.Clear();
        LoadOwners();
    }

    public void Dispose()
    {
        _db.Dispose();
    }
}
