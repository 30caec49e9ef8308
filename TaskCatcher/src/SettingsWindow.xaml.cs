using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.Core.Domain;
using Wpf.Ui.Controls;


namespace TaskCatcher
{
    /// <summary>
    /// The view of SettingsViewModel, which loads and saves the settings, owners and accounts; the
    /// DI scope disposes it when this window closes.
    /// </summary>
    public partial class SettingsWindow : FluentWindow
    {
        private readonly SettingsViewModel _vm;

        public SettingsWindow(SettingsViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
            vm.CloseRequested += Close;
        }

        /// <summary>
        /// A new owner row gets the order after the current maximum, e.g. existing orders 1, 2, 5
        /// give 6. An empty list gives 1.
        /// </summary>
        private void OwnerDataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            if (e.NewItem is Owner newOwner)
            {
                _vm.Owners.InitializeNewOwner(newOwner);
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
                key = Key.None;
            }

            // Modifiers come from the live keyboard state, named as ModifierKeys names them
            // (Control, Alt, Shift, Windows), which is how the settings store them.
            var modifiers = Enum.GetValues<ModifierKeys>()
                .Where(m => m != ModifierKeys.None && Keyboard.Modifiers.HasFlag(m))
                .Select(m => m.ToString())
                .ToList();
            _vm.General.SetCapture(key.ToString(), modifiers);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
