/*
 * Classifies a task's end date against today, as TaskListFilter.Classify returns it.
 */
namespace TaskCatcher.App.Presentation.ViewModels;

public enum DueStatus
{
    None,
    Overdue,
    Today,
    Upcoming,
}
