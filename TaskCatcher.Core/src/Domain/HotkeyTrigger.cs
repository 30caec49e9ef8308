/*
 * Lists the hotkey trigger modes. SettingsMapper parses these member names from the stored Trigger
 * string.
 */
namespace TaskCatcher.Core.Domain;


/// <summary>グローバルホットキーの方式。</summary>
public enum HotkeyTrigger
{
    KeyCombo,         // 指定キー+修飾キー
    DoubleShift,      // Shift単押し2回
    DoubleAlt,        // Alt単押し2回
    DoubleCtrl,       // Ctrl単押し2回
    DoubleRightClick, // マウス右クリック2回
}
