using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.EntityFrameworkCore;


namespace TaskCatcher
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// This window uses its own context and disposes it on Closed. The owner grid edits
        /// entities tracked by this context, so Save persists them through it.
        /// </summary>
        private AppDbContext _db;
        private Key _currentKey;
        private ModifierKeys _currentModifiers;

        /// <summary>
        /// One shared client serves every update check, so repeated clicks do not each create a new
        /// HttpClient.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception. The Outlook test relies
        /// on that to fall back to creating a new instance.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(ref Guid rclsid, IntPtr pvReserved, [MarshalAs(UnmanagedType.Interface)] out object ppunk);

        public SettingsWindow()
        {
            InitializeComponent();
            _db = new AppDbContext();

            // Both values are stored as plain ints and cast back here, so they must hold values
            // written by SaveButton_Click or the setting defaults.
            _currentKey = (Key)Properties.Settings.Default.HotkeyKey;
            _currentModifiers = (ModifierKeys)Properties.Settings.Default.HotkeyModifiers;
            UpdateHotkeyDisplay();

            FromDaysBox.Text = Properties.Settings.Default.DefaultFromDays.ToString();
            ToDaysBox.Text = Properties.Settings.Default.DefaultToDays.ToString();
            AllDayDefaultCheck.IsChecked = Properties.Settings.Default.IsAllDayDefault;
            OutlookDefaultCheck.IsChecked = Properties.Settings.Default.SyncOutlookDefault;
            InitFilterStartCheck.IsChecked = Properties.Settings.Default.FilterStartDefault;
            InitFilterEndCheck.IsChecked = Properties.Settings.Default.FilterEndDefault;

            // Load fills Local in display order. The grid binds to Local, so rows added or edited
            // there are tracked and written by _db.SaveChanges.
            _db.Owners.OrderBy(o => o.DisplayOrder).Load();
            OwnerDataGrid.ItemsSource = _db.Owners.Local.ToObservableCollection();

            StartupCheck.IsChecked = StartupHelper.IsRegistered();

            // バージョン表示のセット
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Only Major, Minor and Build are shown. If Version were null, the parts render as
            // empty text.
            CurrentVersionText.Text = $"ver {ver?.Major}.{ver?.Minor}.{ver?.Build}";

            this.Closed += (s, e) => _db.Dispose();
        }

        /// <summary>
        /// A new owner row gets the order after the current maximum, e.g. existing orders 1, 2, 5
        /// give 6. An empty list gives 1.
        /// </summary>
        private void OwnerDataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            if (e.NewItem is Owner newOwner)
            {
                int maxOrder = 0;
                if (_db.Owners.Local.Any()) { maxOrder = _db.Owners.Local.Max(o => o.DisplayOrder); }
                newOwner.DisplayOrder = maxOrder + 1;
                newOwner.IsDeleted = false;
            }
        }

        private void HotkeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled stops the keystroke from reaching the box or the window, so the key is only
            // recorded.
            e.Handled = true;

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            // Without this, Alt combinations would be recorded as System.
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;

            // A modifier pressed on its own sets no main key, so the box shows only the modifiers
            // while they are held.
            if (key == Key.LeftCtrl || key == Key.RightCtrl ||
                key == Key.LeftAlt || key == Key.RightAlt ||
                key == Key.LeftShift || key == Key.RightShift ||
                key == Key.LWin || key == Key.RWin)
            {
                _currentKey = Key.None;
            }
            else
            {
                _currentKey = key;
            }

            // Modifiers come from the live keyboard state, so the set held when the last
            // non-modifier key went down is kept.
            _currentModifiers = Keyboard.Modifiers;
            UpdateHotkeyDisplay();
        }

        private void HotkeyBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Releases update the display only while no main key is chosen. Once a main key is
            // recorded, letting go of keys keeps the captured combination.
            if (_currentKey == Key.None)
            {
                _currentModifiers = Keyboard.Modifiers;
                UpdateHotkeyDisplay();
            }
        }

        private void UpdateHotkeyDisplay()
        {
            if (_currentKey == Key.None && _currentModifiers == ModifierKeys.None)
            {
                HotkeyBox.Text = "(なし)";
                return;
            }

            string text = "";
            if ((_currentModifiers & ModifierKeys.Control) != 0) text += "Ctrl + ";
            if ((_currentModifiers & ModifierKeys.Alt) != 0) text += "Alt + ";
            if ((_currentModifiers & ModifierKeys.Shift) != 0) text += "Shift + ";
            if ((_currentModifiers & ModifierKeys.Windows) != 0) text += "Win + ";

            if (_currentKey != Key.None)
            {
                text += _currentKey.ToString();
            }
            else
            {
                // With no main key, the trailing separator is trimmed, e.g. "Ctrl + Alt + "
                // becomes "Ctrl + Alt".
                if (text.EndsWith(" + ")) text = text.Substring(0, text.Length - 3);
            }

            HotkeyBox.Text = text;
            HotkeyBox.CaretIndex = HotkeyBox.Text.Length;
        }

        private void ClearHotkeyButton_Click(object sender, RoutedEventArgs e)
        {
            _currentKey = Key.None;
            _currentModifiers = ModifierKeys.None;
            UpdateHotkeyDisplay();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The combination is saved as captured. A modifier-only or cleared combination is
                // stored with Key.None.
                Properties.Settings.Default.HotkeyKey = (int)_currentKey;
                Properties.Settings.Default.HotkeyModifiers = (int)_currentModifiers;

                // An unparsable day count keeps its previous setting instead of failing the save.
                // Negative numbers parse and are stored.
                if (int.TryParse(FromDaysBox.Text, out int f)) Properties.Settings.Default.DefaultFromDays = f;
                if (int.TryParse(ToDaysBox.Text, out int t)) Properties.Settings.Default.DefaultToDays = t;

                Properties.Settings.Default.IsAllDayDefault = AllDayDefaultCheck.IsChecked ?? false;
                Properties.Settings.Default.SyncOutlookDefault = OutlookDefaultCheck.IsChecked ?? false;
                Properties.Settings.Default.FilterStartDefault = InitFilterStartCheck.IsChecked ?? false;
                Properties.Settings.Default.FilterEndDefault = InitFilterEndCheck.IsChecked ?? false;
                // Settings are saved before the registry and database steps. If one of those
                // throws, the settings stay persisted and the window stays open.
                Properties.Settings.Default.Save();

                bool isChecked = StartupCheck.IsChecked ?? false;
                // The Run key is written only when the requested state differs from the current
                // one.
                if (StartupHelper.IsRegistered() != isChecked)
                {
                    StartupHelper.SetStartup(isChecked);
                }

                // This commits the owner grid edits. On an exception the message is shown and the
                // window stays open.
                _db.SaveChanges();
                MessageBox.Show("設定を保存しました。");
                this.Close();
            }
            catch (Exception ex) { MessageBox.Show("エラー: " + ex.Message); }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private async void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is expected to be wired only to a Button.
            var btn = sender as Button;
            btn!.IsEnabled = false;
            btn.Content = "確認中...";

            try
            {
                // キャッシュ対策でURLにパラメータ付与
                string url = "https://updates.example/taskcatcher/wp-json/wp/v2/pages?slug=app-version";
                // The tick count makes every request URL unique, so caches in between return a
                // fresh response.
                url += "&t=" + DateTime.Now.Ticks.ToString();

                var response = await _httpClient.GetStringAsync(url);
                using var doc = System.Text.Json.JsonDocument.Parse(response);

                // The root is expected to be a JSON array of pages. Any other root type throws and
                // is reported by the catch.
                if (doc.RootElement.GetArrayLength() > 0)
                {
                    var page = doc.RootElement[0];
                    if (page.TryGetProperty("acf", out var acf))
                    {
                        // A missing field throws, and the catch reports it.
                        string latestVer = acf.GetProperty("app_version").GetString()!;
                        string downloadUrl = acf.GetProperty("download_url").GetString()!;

                        Version currentVer = Assembly.GetExecutingAssembly().GetName().Version!;

                        // バージョン比較
                        if (Version.TryParse(latestVer, out Version? serverVer))
                        {
                            if (serverVer > currentVer)
                            {
                                if (MessageBox.Show($"新しいバージョン ({serverVer}) があります！\nダウンロードページを開きますか？", "アップデート", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                {
                                    // Only absolute http or https URLs are passed to the shell.
                                    // Any other value from the server only produces an error
                                    // message.
                                    if (Uri.TryCreate(downloadUrl, UriKind.Absolute, out Uri? downloadUri) &&
                                        (downloadUri.Scheme == Uri.UriSchemeHttps || downloadUri.Scheme == Uri.UriSchemeHttp))
                                    {
                                        Process.Start(new ProcessStartInfo(downloadUri.AbsoluteUri) { UseShellExecute = true });
                                    }
                                    else
                                    {
                                        MessageBox.Show("ダウンロードURLの形式が不正です。", "エラー");
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("お使いのバージョンは最新です。", "確認完了");
                            }
                        }
                        else
                        {
                            MessageBox.Show("バージョン情報の形式が不正です。", "エラー");
                        }
                    }
                    else
                    {
                        MessageBox.Show("バージョン情報(ACF)が見つかりませんでした。", "エラー");
                    }
                }
                else
                {
                    MessageBox.Show("ページが見つかりませんでした。", "エラー");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("確認に失敗しました。\n" + ex.Message, "エラー");
            }
            finally
            {
                // This runs in finally, so the button is restored after success, an error message
                // or an exception.
                btn.Content = "最新バージョンを確認";
                btn.IsEnabled = true;
            }
        }

        private void OutlookTestButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Application? outlook = null;
            Microsoft.Office.Interop.Outlook.NameSpace? ns = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder? folder = null;
            try
            {
                try
                {
                    // The code first attaches to a running instance. GetActiveObject throws when
                    // none is registered, and the catch then creates a new one.
                    Guid clsid = new Guid("0006F03A-0000-0000-C000-000000000046");
                    GetActiveObject(ref clsid, nint.Zero, out object obj);
                    outlook = (Microsoft.Office.Interop.Outlook.Application)obj;
                }
                catch
                {
                    outlook = new Microsoft.Office.Interop.Outlook.Application();
                }

                ns = outlook.GetNamespace("MAPI");
                // Logs on without showing a profile dialog.
                ns.Logon(Missing.Value, Missing.Value, false, true);
                var recipient = ns.CurrentUser;
                folder = ns.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderTasks);
                // Reading the item count shows the default tasks folder is reachable, not just
                // that the process started.
                int count = folder.Items.Count;

                OutlookStatusText.Text = $"OK: {recipient.Name}";
                OutlookStatusText.Foreground = Brushes.Green;
                MessageBox.Show($"接続成功！\n\nアカウント: {recipient.Name}\n現在のタスク数: {count}件\n\nこれでMicrosoft To Do連携が可能です。");
            }
            catch (Exception ex)
            {
                OutlookStatusText.Text = "接続エラー";
                OutlookStatusText.Foreground = Brushes.Red;
                MessageBox.Show("Outlook接続エラー: " + ex.Message + "\n\nOutlookが起動しているか確認してください。");
            }
            finally
            {
                // Released in reverse order of acquisition, whether or not the test succeeded.
                if (folder != null) Marshal.ReleaseComObject(folder);
                if (ns != null) Marshal.ReleaseComObject(ns);
                if (outlook != null) Marshal.ReleaseComObject(outlook);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) { this.Close(); }
    }
}
