namespace TaskCatcher.Core.Domain;


/// <summary>グローバルホットキーの設定値。Keyは1キー（例: "T"）。</summary>
public record HotkeyBinding(HotkeyTrigger Trigger, string Key, IReadOnlyList<string> Modifiers)
{
    /// <summary>既定値: 組合せ Ctrl+Alt+T。</summary>
    public static HotkeyBinding Default => new(HotkeyTrigger.KeyCombo, "T", ["Control", "Alt"]);
}
