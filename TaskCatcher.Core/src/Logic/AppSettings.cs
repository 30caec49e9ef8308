/*
 * Holds the whole settings model serialised to JSON, split into hotkey, Add Task defaults and list
 * sub-objects. Each sub-object is created with its own default values, so a freshly built instance
 * is already a complete default configuration. CreateDefault just returns such an instance.
 */
namespace TaskCatcher.Core.Logic;

/// <summary>設定ファイルの全体モデル(JSONにシリアライズ)。SchemaVersionはスキーマ版（将来のマイグレーション用）。</summary>
public class AppSettings
{
    public int SchemaVersion { get; set; } = 1;
    /// <summary>
    /// Kept as a plain string, so any value read from JSON is passed through unchanged.
    /// </summary>
    public string Theme { get; set; } = "System";   // System | Light | Dark
    public HotkeySettings Hotkey { get; set; } = new();
    public DefaultsSettings Defaults { get; set; } = new();
    public ListSettings List { get; set; } = new();
    /// <summary>初回起動ならtrue。</summary>
    public bool IsFirstRun { get; set; } = true;
    /// <summary>Outlook連携先のアカウント表記(SMTPアドレス等)。</summary>
    public string OutlookAccount { get; set; } = "";

    /// <summary>既定値でAppSettingsを生成（初回起動時に設定ファイルが無い場合の保存用）。</summary>
    public static AppSettings CreateDefault() => new();
}

/// <summary>ホットキー設定（Trigger: KeyCombo(組合せ=Keyを使う) | Double系＝同一キー連続2回＝Keyは使わない）。</summary>
public class HotkeySettings
{
    /// <summary>
    /// SettingsMapper.ToBinding parses this into HotkeyTrigger, and an unrecognised string falls
    /// back to KeyCombo.
    /// </summary>
    public string Trigger { get; set; } = "KeyCombo";
    public string Key { get; set; } = "T";
    /// <summary>
    /// Together with Key, this default gives Ctrl+Alt+T, the same as HotkeyBinding.Default.
    /// </summary>
    public List<string> Modifiers { get; set; } = new() { "Control", "Alt" };
}

/// <summary>Add Task画面の初期値（FromTimeは09:00、ToTimeは10:00）。</summary>
public class DefaultsSettings
{
    public int FromDays { get; set; }            // 前半（F）の初期値: 相対日付offset（0=当日）
    /// <summary>
    /// HH:mm strings are later read by TaskDraftAssembler.ParseTime and compared ordinally by
    /// DateRangeValidator, so hours must be two digits for that comparison to order them correctly.
    /// </summary>
    public string FromTime { get; set; } = "09:00";
    public int ToDays { get; set; } = 7;         // 後半（T）の初期値: 相対日付offset（7=一週間）
    public string ToTime { get; set; } = "10:00";
    public bool IsAllDay { get; set; }
    /// <summary>カレンダー連携の初期値（Add Task画面のチェックボックス）。</summary>
    public bool SyncOutlook { get; set; } = true;
    public bool SyncGoogleCalendar { get; set; }
    public bool SyncGoogleTasks { get; set; }
    public bool SyncOutlookTodo { get; set; } = true;
}

/// <summary>一覧の初期挙動。</summary>
public class ListSettings
{
    /// <summary>期間フィルタ（開始側）の初期値。</summary>
    public bool FilterStartOnByDefault { get; set; } = true;
    /// <summary>期間フィルタ（終了側）の初期値。</summary>
    public bool FilterEndOnByDefault { get; set; } = true;
}
