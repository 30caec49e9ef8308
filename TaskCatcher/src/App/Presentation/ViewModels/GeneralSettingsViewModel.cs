/*
 * Holds the editable state of the general settings page and converts it to and from AppSettings.
 * LoadFrom copies stored values into observable properties, the page edits them, and WriteTo
 * copies them back. The hotkey key and modifiers live in private fields that change only through
 * SetCapture, ClearHotkey and LoadFrom, and each of these ends by rebuilding HotkeyDisplay through
 * HotkeyCaptureFormatter. The five trigger flags act as a radio group: turning one on clears the
 * others through the generated change hooks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;

namespace TaskCatcher.App.Presentation.ViewModels;

// 全般設定（ホットキー・入力デフォルト・一覧既定）の編集と設定との双方向変換を担うViewModel。
public partial class GeneralSettingsViewModel : ObservableObject
{
    // ホットキーのトリガー選択（いずれか1つだけが有効）。
    [ObservableProperty] private bool _isDoubleShift;
    [ObservableProperty] private bool _isDoubleAlt;
    [ObservableProperty] private bool _isDoubleCtrl;
    [ObservableProperty] private bool _isDoubleRightClick;

    // 他のトリガー種別（二連/右クリック）が選ばれている時は入力を無効化（IsCaptureEnabled）する。
    [ObservableProperty] private bool _isKeyCombo = true;
    /// <summary>
    /// Only a key-combination trigger uses the recorded key, so capture is enabled exactly when
    /// IsKeyCombo is true; OnIsKeyComboChanged raises the change for this derived property.
    /// </summary>
    public bool IsCaptureEnabled => IsKeyCombo;

    [ObservableProperty] private string _hotkeyDisplay = "";

    [RelayCommand]
    private void ClearHotkey()
    {
        // "None" marks the absence of a main key; the formatter leaves it out, so clearing shows
        // its empty placeholder.
        _captureKey = "None";
        _captureModifiers = new();
        RefreshHotkeyDisplay();
    }

    private void RefreshHotkeyDisplay()
    {
        HotkeyDisplay = HotkeyCaptureFormatter.Format(_captureKey, _captureModifiers);
    }

    // 時刻の選択肢は00:00〜23:30の半時間刻み48件。
    public ObservableCollection<string> TimeOptions { get; } = [];

    public GeneralSettingsViewModel()
    {
        // Each hour adds two entries, e.g. h=9 gives "09:00" and "09:30"; the 00 format pads
        // single digits, so the "09:00" and "10:00" defaults appear among the options.
        for (var h = 0; h < 24; h++)
        {
            TimeOptions.Add($"{h:00}:00");
            TimeOptions.Add($"{h:00}:30");
        }

        RefreshHotkeyDisplay();
    }

    private void ClearOtherTriggers(string keep)
    {
        // Clearing a flag fires its hook with false, which does nothing, so these calls never
        // recurse.
        if (keep != nameof(IsKeyCombo)) IsKeyCombo = false;
        if (keep != nameof(IsDoubleShift)) IsDoubleShift = false;
        if (keep != nameof(IsDoubleAlt)) IsDoubleAlt = false;
        if (keep != nameof(IsDoubleCtrl)) IsDoubleCtrl = false;
        if (keep != nameof(IsDoubleRightClick)) IsDoubleRightClick = false;
    }

    partial void OnIsKeyComboChanged(bool value)
    {
        // Raised on both true and false so the capture controls follow the flag either way.
        OnPropertyChanged(nameof(IsCaptureEnabled));
        if (value) ClearOtherTriggers(nameof(IsKeyCombo));
    }

    partial void OnIsDoubleShiftChanged(bool value)
    {
        if (value) ClearOtherTriggers(nameof(IsDoubleShift));
    }

    partial void OnIsDoubleAltChanged(bool value)
    {
        if (value) ClearOtherTriggers(nameof(IsDoubleAlt));
    }

    partial void OnIsDoubleCtrlChanged(bool value)
    {
        if (value) ClearOtherTriggers(nameof(IsDoubleCtrl));
    }

    partial void OnIsDoubleRightClickChanged(bool value)
    {
        if (value) ClearOtherTriggers(nameof(IsDoubleRightClick));
    }

    // キャプチャしたキー（主キーと修飾キー Control/Alt/Shift/Windows）。既定は Ctrl+Alt+T。
    private string _captureKey = "T";
    private List<string> _captureModifiers = new() { "Control", "Alt" };

    public void SetCapture(string key, IReadOnlyList<string> modifiers)
    {
        _captureKey = string.IsNullOrEmpty(key) ? "None" : key;
        // ToList copies the list, so later changes to the caller's list don't alter the stored
        // modifiers.
        _captureModifiers = modifiers.ToList();
        RefreshHotkeyDisplay();
    }

    [ObservableProperty] private string _fromDaysText = "0";
    [ObservableProperty] private string _toDaysText = "7";

    [ObservableProperty] private string _fromTime = "09:00";
    [ObservableProperty] private string _toTime = "10:00";

    [ObservableProperty] private bool _isAllDayDefault;
    [ObservableProperty] private bool _syncOutlook;
    [ObservableProperty] private bool _syncOutlookTodo;
    [ObservableProperty] private bool _syncGoogleCalendar;
    [ObservableProperty] private bool _syncGoogleTasks;
    [ObservableProperty] private bool _filterStartDefault;
    [ObservableProperty] private bool _filterEndDefault;

    public void LoadFrom(AppSettings s)
    {
        // If parsing fails, t is default(HotkeyTrigger); when that matches none of the five flags,
        // the check below falls back to KeyCombo.
        _ = Enum.TryParse<HotkeyTrigger>(s.Hotkey.Trigger, out var t);
        IsKeyCombo = t is HotkeyTrigger.KeyCombo;
        IsDoubleShift = t is HotkeyTrigger.DoubleShift;
        IsDoubleAlt = t is HotkeyTrigger.DoubleAlt;
        IsDoubleCtrl = t is HotkeyTrigger.DoubleCtrl;
        IsDoubleRightClick = t is HotkeyTrigger.DoubleRightClick;
        if (!IsKeyCombo && !IsDoubleShift && !IsDoubleAlt && !IsDoubleCtrl && !IsDoubleRightClick)
        {
            IsKeyCombo = true;
        }

        _captureKey = string.IsNullOrEmpty(s.Hotkey.Key) ? "None" : s.Hotkey.Key;
        // A null list becomes empty, and the copy keeps edits here from touching the settings
        // object.
        _captureModifiers = s.Hotkey.Modifiers?.ToList() ?? [];
        // キーも修飾も未設定なら既定の Ctrl+Alt+T に戻す
        if (_captureKey == "None" && _captureModifiers.Count == 0)
        {
            _captureKey = "T";
            _captureModifiers = new() { "Control", "Alt" };
        }

        RefreshHotkeyDisplay();
        // Day offsets are edited as text, and WriteTo writes them back only if they parse as int.
        FromDaysText = s.Defaults.FromDays.ToString();
        ToDaysText = s.Defaults.ToDays.ToString();
        // Empty stored times fall back to the same defaults the fields start with.
        FromTime = string.IsNullOrEmpty(s.Defaults.FromTime) ? "09:00" : s.Defaults.FromTime;
        ToTime = string.IsNullOrEmpty(s.Defaults.ToTime) ? "10:00" : s.Defaults.ToTime;
        IsAllDayDefault = s.Defaults.IsAllDay;
        SyncOutlook = s.Defaults.SyncOutlook;
        SyncOutlookTodo = s.Defaults.SyncOutlookTodo;
        SyncGoogleCalendar = s.Defaults.SyncGoogleCalendar;
        SyncGoogleTasks = s.Defaults.SyncGoogleTasks;
        FilterStartDefault = s.List.FilterStartOnByDefault;
        FilterEndDefault = s.List.FilterEndOnByDefault;
    }

    public void WriteTo(AppSettings s)
    {
        // Key and modifiers are written even when a non-key trigger is chosen, so the recorded
        // combination survives a switch of trigger.
        s.Hotkey.Trigger = SelectedTrigger().ToString();
        s.Hotkey.Key = _captureKey;
        s.Hotkey.Modifiers = _captureModifiers.ToList();
        // Text that does not parse, e.g. "abc" or "", leaves the stored value as it was.
        if (int.TryParse(FromDaysText, out var fd)) s.Defaults.FromDays = fd;
        if (int.TryParse(ToDaysText, out var td)) s.Defaults.ToDays = td;
        s.Defaults.FromTime = FromTime;
        s.Defaults.ToTime = ToTime;
        s.Defaults.IsAllDay = IsAllDayDefault;
        s.Defaults.SyncOutlook = SyncOutlook;
        s.Defaults.SyncOutlookTodo = SyncOutlookTodo;
        s.Defaults.SyncGoogleCalendar = SyncGoogleCalendar;
        s.Defaults.SyncGoogleTasks = SyncGoogleTasks;
        s.List.FilterStartOnByDefault = FilterStartDefault;
        s.List.FilterEndOnByDefault = FilterEndDefault;
    }

    private HotkeyTrigger SelectedTrigger()
    {
        // Double triggers are checked first, and with every flag false the result is KeyCombo.
        if (IsDoubleShift) return HotkeyTrigger.DoubleShift;
        if (IsDoubleAlt) return HotkeyTrigger.DoubleAlt;
        if (IsDoubleCtrl) return HotkeyTrigger.DoubleCtrl;
        if (IsDoubleRightClick) return HotkeyTrigger.DoubleRightClick;
        return HotkeyTrigger.KeyCombo;
    }
}
