/*
 * Adds or removes a TaskCatcher value under the current user's Run registry key, holding the
 * running executable's path, so Windows starts the app at logon. IsRegistered checks only that the
 * value exists, not its path.
 */
using Microsoft.Win32;
using System.Diagnostics;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Infrastructure.Platform
{
    public class StartupService : IStartupService
    {
        // アプリケーションの名前（レジストリに登録される名前）
        private const string AppName = "TaskCatcher";

        // スタートアップ登録のレジストリキーのパス
        private const string RunPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        // 現在スタートアップに登録されているか確認
        public bool IsRegistered()
        {
            // A missing Run key gives null, so this returns false.
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunPath))
            {
                // 値が存在すれば登録済み
                return key?.GetValue(AppName) != null;
            }
        }

        // スタートアップへの登録/解除
        public void SetStartup(bool register)
        {
            // Opened writable, since SetValue and DeleteValue need write access.
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RunPath, true))
            {
                // Unregistering passes false to DeleteValue, so an absent value raises no error.
                if (register)
                {
                    // 自分自身のパスを取得
                    string exePath = Process.GetCurrentProcess().MainModule!.FileName;
                    // 登録
                    key!.SetValue(AppName, exePath);
                }
                else
                {
                    // 削除
                    key!.DeleteValue(AppName, false);
                }
            }
        }
    }
}
