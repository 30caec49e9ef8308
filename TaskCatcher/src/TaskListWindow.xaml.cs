using System;
using TaskCatcher.App.Presentation.ViewModels;
using Wpf.Ui.Controls;

namespace TaskCatcher
{
    /// <summary>
    /// The view of TaskListViewModel: the view model loads, filters, edits and deletes the tasks
    /// through its own context, which the DI scope disposes when this window closes.
    /// </summary>
    public partial class TaskListWindow : FluentWindow
    {
        public TaskListWindow(TaskListViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            vm.LoadCommand.Execute(null);
            vm.CloseRequested += Close;
        }
    }
}
