using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;

namespace TaskCatcher
{
    public partial class TaskListWindow : Window
    {
        private AppDbContext _db;
        public List<Owner> AllOwners { get; set; }

        public TaskListWindow()
        {
            InitializeComponent();
            _db = new AppDbContext();

            // Owners are read once when the window opens, so owners added later appear only after
            // reopening.
            AllOwners = _db.Owners.OrderBy(o => o.DisplayOrder).ToList();

            // フィルター状態を設定から復元
            FilterStartCheck.IsChecked = Properties.Settings.Default.FilterStartDefault;
            FilterEndCheck.IsChecked = Properties.Settings.Default.FilterEndDefault;

            // This must run before ApplyFilter, which does nothing while ItemsSource is still
            // null.
            LoadData();

            // 読み込み後にフィルターを適用
            ApplyFilter();

            this.Closed += (s, e) => _db.Dispose();
        }

        private void LoadData()
        {
            _db.Tasks.Load();
            // The view wraps Local, so grid edits are tracked. ApplyFilter passes this view back
            // to GetDefaultView, which returns the same view.
            ICollectionView view = CollectionViewSource.GetDefaultView(_db.Tasks.Local.ToObservableCollection());
            view.SortDescriptions.Clear();
            // Latest due date first, then latest start date, then Id, so ties keep a fixed order.
            view.SortDescriptions.Add(new SortDescription("ToDate", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("FromDate", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));
            TaskDataGrid.ItemsSource = view;
        }

        private void SaveChangesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only Modified entries get a new UpdatedAt. This must happen before SaveChanges,
                // which resets the states to Unchanged.
                var modifiedEntries = _db.ChangeTracker.Entries().Where(p => p.State == Microsoft.EntityFrameworkCore.EntityState.Modified);
                foreach (var entry in modifiedEntries) { if (entry.Entity is TaskItem item) { item.UpdatedAt = DateTime.Now; } }
                _db.SaveChanges();
                // Redraws rows so the new UpdatedAt values show.
                TaskDataGrid.Items.Refresh();
                MessageBox.Show("変更を保存しました！");
            }
            catch (Exception ex) { MessageBox.Show("保存エラー: " + ex.Message); }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) { this.Close(); }

        // フィルター適用ロジック
        private void ApplyFilter()
        {
            var view = CollectionViewSource.GetDefaultView(TaskDataGrid.ItemsSource);
            // Setting IsChecked in the constructor fires Filter_Changed before LoadData has set
            // ItemsSource, so this guard returns early.
            if (view == null) return;

            view.Filter = item =>
            {
                if (item is not TaskItem task) return false;

                bool isVisible = true;
                // Comparison is by date only, e.g. with today the 10th, a task starting the 10th
                // passes the start filter and one due the 9th fails the end filter.
                DateTime today = DateTime.Today; // 今日の0時0分

                // ① ☆付き（開始）フィルター
                // チェックONなら、Fromが空、または今日より未来のものは非表示
                if (FilterStartCheck.IsChecked == true)
                {
                    // Fromが今日以前(Day <= Today)のものだけ表示
                    if (!task.FromDate.HasValue || task.FromDate.Value.Date > today)
                    {
                        isVisible = false;
                    }
                }

                // ② ボタン（終了）フィルター
                if (FilterEndCheck.IsChecked == true)
                {
                    // Toが今日以降(Day >= Today)のものだけ表示
                    if (!task.ToDate.HasValue || task.ToDate.Value.Date < today)
                    {
                        isVisible = false;
                    }
                }

                return isVisible;
            };

            // 表示を更新
            view.Refresh();
        }

        // チェック切り替え時イベント
        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            ApplyFilter();
        }
    }
}
