/*
 * Writes appointments and to-do items into the running desktop mail client through late-bound COM.
 * It also lists the client's stores that hold a calendar or task folder, and tests the connection.
 * Each public operation first gets the application object, then walks namespace, folder and item,
 * releasing every COM reference in a finally block. A saved account display name picks which store
 * receives new items; when that name is blank or unmatched, the client's default folder is used. A
 * marker file in the data directory records whether the last connection test succeeded.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TaskCatcher.App.Infrastructure.Settings;
using TaskCatcher.Core.Abstractions;
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;

namespace TaskCatcher.App.Infrastructure.Sync;

public class OutlookSyncService : IOutlookSyncService
{
    private readonly ISettingsStore _settings;

    public OutlookSyncService(ISettingsStore settings)
    {
        _settings = settings;
    }

    /// <summary>
    /// Only the file's existence acts as the success flag; the timestamp written inside it is never
    /// read in this class.
    /// </summary>
    private static string LastOkMarkerFile =>
        Path.Combine(AppPaths.DataDir, "outlook_last_ok.flag");

    /// <summary>
    /// Called only after a successful test; write failures are swallowed so that a passed test
    /// still returns its result.
    /// </summary>
    private static void RecordConnectionOk()
    {
        try
        {
            Directory.CreateDirectory(AppPaths.DataDir);
            File.WriteAllText(LastOkMarkerFile, DateTime.Now.ToString("o"));
        }
        catch { /* マーカー書き込み失敗は無視 */ }
    }

    private static void ClearConnectionOk()
    {
        try { if (File.Exists(LastOkMarkerFile)) File.Delete(LastOkMarkerFile); }
        catch { /* 無視 */ }
    }

    /// <summary>
    /// Checks the machine-wide registration before the per-user one and returns the first
    /// registered path that exists on disk, or null if neither does.
    /// </summary>
    private static string? GetClassicOutlookPath()
    {
        foreach (var root in new[] { Microsoft.Win32.Registry.LocalMachine, Microsoft.Win32.Registry.CurrentUser })
        {
            try
            {
                using var key = root.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE");
                var path = key?.GetValue(null) as string;
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    return path;
            }
            catch { /* 無視して次へ */ }
        }
        return null;
    }

    /// <summary>
    /// With PreserveSig false, a failing HRESULT surfaces as an exception, which GetActiveObject
    /// catches.
    /// </summary>
    [DllImport("oleaut32.dll", EntryPoint = "GetActiveObject", PreserveSig = false)]
    private static extern void NativeGetActiveObject(
        ref Guid rclsid,
        IntPtr pReserved,
        [MarshalAs(UnmanagedType.Interface)] out object ppunk);

    private object? GetOutlookApp()
    {
        // GetActiveObject returns null rather than throwing when no instance is running, and a
        // new instance is then created.
        object? app = GetActiveObject("Outlook.Application");
        if (app == null)
        {
            var t = Type.GetTypeFromProgID("Outlook.Application");
            if (t != null)
                app = Activator.CreateInstance(t);
        }

        return app;
    }

    /// <summary>
    /// Resolves the CLSID from the ProgID and asks for the running instance; an unregistered ProgID
    /// and no running instance both yield null rather than an exception.
    /// </summary>
    private object? GetActiveObject(string progId)
    {
        Guid clsid;
        try { clsid = Type.GetTypeFromProgID(progId)!.GUID; }
        catch { return null; }

        try
        {
            NativeGetActiveObject(ref clsid, IntPtr.Zero, out var obj);
            return obj;
        }
        catch { return null; }
    }

    /// <summary>
    /// Returns without doing anything unless both dates are set, because an appointment needs a
    /// start and an end. The item goes to the configured account's calendar when that calendar is
    /// found; otherwise CreateItem places it in the default calendar.
    /// </summary>
    public void AddAppointment(TaskItem task, string ownerName)
    {
        if (task.FromDate == null || task.ToDate == null) return;
        dynamic? outlook = GetOutlookApp();
        if (outlook == null) return;
        dynamic? ns = null, folder = null, item = null;
        try
        {
            ns = outlook.GetNamespace("MAPI");
            folder = GetConfiguredFolder(ns, 9 /* olFolderCalendar */);
            item = folder != null
                ? folder.Items.Add(1 /* olAppointmentItem */)
                : outlook.CreateItem(1 /* olAppointmentItem */);
            item.Subject = task.Title;
            item.Start = task.FromDate.Value;
            item.End   = task.ToDate.Value;
            item.Body  = SyncBodyBuilder.BuildOutlookBody(ownerName, task.Importance, task.Memo);
            item.Save();
        }
        finally
        {
            // Released in reverse order of acquisition; outlook cannot be null here because the
            // null case returned before the try block.
            if (item != null) Marshal.ReleaseComObject(item);
            if (folder != null) Marshal.ReleaseComObject(folder);
            if (ns != null) Marshal.ReleaseComObject(ns);
            Marshal.ReleaseComObject(outlook);
        }
    }

    /// <summary>
    /// Unlike appointments, tasks need no dates: each date is copied only when present, and the
    /// task's importance is also mapped onto the item.
    /// </summary>
    public void AddTask(TaskItem task, string ownerName)
    {
        dynamic? outlook = GetOutlookApp();
        if (outlook == null) return;
        dynamic? ns = null, folder = null, item = null;
        try
        {
            ns = outlook.GetNamespace("MAPI");
            folder = GetConfiguredFolder(ns, 13 /* olFolderTasks */);
            item = folder != null
                ? folder.Items.Add(3 /* olTaskItem */)
                : outlook.CreateItem(3 /* olTaskItem */);
            item.Subject = task.Title;
            if (task.FromDate != null) item.StartDate = task.FromDate.Value;
            if (task.ToDate != null)   item.DueDate   = task.ToDate.Value;
            item.Body = SyncBodyBuilder.BuildOutlookBody(ownerName, task.Importance, task.Memo);
            item.Importance = PriorityMapper.ToOutlookImportance(task.Importance);
            item.Save();
        }
        finally
        {
            if (item != null) Marshal.ReleaseComObject(item);
            if (folder != null) Marshal.ReleaseComObject(folder);
            if (ns != null) Marshal.ReleaseComObject(ns);
            Marshal.ReleaseComObject(outlook);
        }
    }

    /// <summary>
    /// Compares store display names with the saved account case-insensitively, so a saved name that
    /// differs only in letter case still matches. COM collections are 1-based, hence the loop runs
    /// from 1 to Count. A blank setting, no match or any COM error all return null, which makes the
    /// callers fall back to the default folder.
    /// </summary>
    private object? GetConfiguredFolder(dynamic ns, int defaultFolderType)
    {
        var account = _settings.Current.OutlookAccount;
        if (string.IsNullOrWhiteSpace(account)) return null;

        dynamic? stores = null;
        try
        {
            stores = ns.Stores;
            int n = (int)stores.Count;
            for (int i = 1; i <= n; i++)
            {
                var store = stores[i];
                try
                {
                    if (string.Equals((string)store.DisplayName, account, StringComparison.OrdinalIgnoreCase))
                        return store.GetDefaultFolder(defaultFolderType);
                }
                finally { Marshal.ReleaseComObject(store); }
            }
        }
        catch { /* 指定アカウントが見つからない → プライマリにフォールバック */ }
        finally { if (stores != null) Marshal.ReleaseComObject(stores); }

        return null;
    }

    /// <summary>
    /// Only attaches to an already running instance and never creates one, so it returns an empty
    /// list when the client is not open. Stores without a name or without either default folder are
    /// left out, and a failure on one store skips just that store.
    /// </summary>
    public IReadOnlyList<string> GetAccounts()
    {
        dynamic? outlook = GetActiveObject("Outlook.Application");
        if (outlook == null) return Array.Empty<string>();

        dynamic? ns = null, stores = null;
        try
        {
            ns = outlook.GetNamespace("MAPI");
            var result = new List<string>();
            stores = ns.Stores;
            int n = (int)stores.Count;
            for (int i = 1; i <= n; i++)
            {
                dynamic? store = null;
                try
                {
                    store = stores[i];
                    string name = store.DisplayName;
                    if (!string.IsNullOrWhiteSpace(name) && StoreSupportsCalendarOrTasks(store))
                        result.Add(name);
                }
                catch { /* 個別ストアの取得失敗は無視 */ }
                finally
                {
                    if (store != null)
                    {
                        try { Marshal.ReleaseComObject(store); } catch { }
                    }
                }
            }
            return result;
        }
        catch { return Array.Empty<string>(); }
        finally
        {
            if (stores != null)
            {
                try { Marshal.ReleaseComObject(stores); } catch { }
            }
            if (ns != null)
            {
                try { Marshal.ReleaseComObject(ns); } catch { }
            }
            try { Marshal.ReleaseComObject(outlook); } catch { }
        }
    }

    /// <summary>
    /// A store qualifies if either folder exists; for example, a store with tasks but no calendar
    /// still counts.
    /// </summary>
    private static bool StoreSupportsCalendarOrTasks(dynamic store)
    {
        // 9 = olFolderCalendar, 13 = olFolderTasks
        return TryHasDefaultFolder(store, 9) || TryHasDefaultFolder(store, 13);
    }

    private static bool TryHasDefaultFolder(dynamic store, int folderType)
    {
        dynamic? folder = null;
        try
        {
            folder = store.GetDefaultFolder(folderType);
            return folder != null;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (folder != null)
            {
                try { Marshal.ReleaseComObject(folder); } catch { }
            }
        }
    }

    /// <summary>
    /// Logs on without a dialog, reads the current user and the task folder's item count, and only
    /// then writes the success marker. Any failure deletes the marker and rethrows, so the caller
    /// sees the original error. On success it returns the user's name and the task count.
    /// </summary>
    public string TestConnection()
    {
        dynamic? outlook = null;
        dynamic? ns = null;
        dynamic? folder = null;
        try
        {
            outlook = GetOutlookApp();
            if (outlook == null) throw new InvalidOperationException("Outlookが見つかりません。");
            ns = outlook.GetNamespace("MAPI");
            // Passes Missing for profile and password, false to suppress the logon dialog, and
            // true to request a new session.
            ns.Logon(Missing.Value, Missing.Value, false, true);
            dynamic me = ns.CurrentUser;
            folder = ns.GetDefaultFolder(13 /* olFolderTasks */);
            int count = (int)folder.Items.Count;
            RecordConnectionOk();
            return string.Format("OK: {0} / タスク {1}件", me.Name, count);
        }
        catch
        {
            ClearConnectionOk();
            throw;
        }
        finally
        {
            if (folder != null) Marshal.ReleaseComObject(folder);
            if (ns != null) Marshal.ReleaseComObject(ns);
            if (outlook != null) Marshal.ReleaseComObject(outlook);
        }
    }

    /// <summary>
    /// Starts the registered executable through the shell when it is found. Otherwise it returns
    /// true if a COM application object could be obtained, releasing that object right away, and
    /// false if neither way worked.
    /// </summary>
    public bool LaunchClassicOutlook()
    {
        var path = GetClassicOutlookPath();
        if (path != null)
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }

        var outlook = GetOutlookApp();
        if (outlook != null)
        {
            try { Marshal.ReleaseComObject(outlook); } catch { }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reflects only the outcome of the most recent test; the marker's age is not checked.
    /// </summary>
    public bool WasLastConnectionOk() => File.Exists(LastOkMarkerFile);
}
