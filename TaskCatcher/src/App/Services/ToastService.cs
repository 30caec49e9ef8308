/*
 * Shows notifications as tray balloon messages through whichever tray icon the accessor returns at
 * the moment of the call.
 */
using System;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Services;

/// <summary>トレイバルーン通知。</summary>
public class ToastService : INotificationService
{
    private readonly Func<TaskbarIcon?> _iconAccessor;

    public ToastService(Func<TaskbarIcon?> iconAccessor) => _iconAccessor = iconAccessor;

    public void Info(string message) => Notify("TaskCatcher", message);

    public void Error(string message) => Notify("TaskCatcher", message);

    /// <summary>
    /// When the accessor returns null the call is skipped and nothing is shown; Info and Error
    /// produce the same balloon with the same title and no icon.
    /// </summary>
    private void Notify(string title, string message) =>
        _iconAccessor()?.ShowNotification(title, message, NotificationIcon.None);
}
