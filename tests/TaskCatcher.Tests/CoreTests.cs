/*
 * The Core rules the jobs rest on: range normalising, draft assembly, Outlook importance, the hotkey
 * binding and the sync bodies.
 */
using TaskCatcher.Core.Domain;
using TaskCatcher.Core.Logic;
using Xunit;

namespace TaskCatcher.Tests;

public class CoreTests
{
    private static readonly DateTime Day = new(2026, 12, 18);

    [Fact]
    public void DateRangeValidator_RaisesTheEnd_AndOrdersSameDayTimesOnlyWhenTimed()
    {
        Assert.Equal((Day, Day, "11:00", "09:00"), DateRangeValidator.Normalize(Day.AddHours(5), Day.AddDays(-1), "11:00", "09:00", true));
        Assert.Equal((Day, Day, "10:30", "10:30"), DateRangeValidator.Normalize(Day, Day, "10:30", "09:00", false));
        Assert.Equal((Day, Day.AddDays(1), "10:30", "09:00"), DateRangeValidator.Normalize(Day, Day.AddDays(1), "10:30", "09:00", false));
    }

    [Fact]
    public void TaskDraftAssembler_AddsTimesUnlessAllDay_AndAnUnparsableTimeIsMidnight()
    {
        var draft = new TaskDraft("t", "m", Day.AddHours(3), Day.AddDays(1), "09:15", "x", false, 2, 7);
        var item = TaskDraftAssembler.ToTaskItem(draft, Day);

        Assert.Equal((Day.AddHours(9).AddMinutes(15), Day.AddDays(1)), (item.FromDate, item.ToDate));
        Assert.Equal(("t", "m", 2, 7, Day, Day, 0), (item.Title, item.Memo, item.OwnerId, item.Importance, item.CreatedAt, item.UpdatedAt, item.Id));
        Assert.Equal((Day, Day.AddDays(1)), TaskDraftAssembler.ResolveRange(draft with { IsAllDay = true }));
    }

    [Theory]
    [InlineData(5, 2)]
    [InlineData(1, 1)]
    [InlineData(0, 0)]
    public void PriorityMapper_MapsToOutlookImportance(int importance, int expected)
        => Assert.Equal(expected, PriorityMapper.ToOutlookImportance(importance));

    [Fact]
    public void SettingsMapper_ParsesTheTrigger_AndFallsBackToKeyCombo()
    {
        var s = AppSettings.CreateDefault();
        s.Hotkey.Trigger = "DoubleShift";
        Assert.Equal(HotkeyTrigger.DoubleShift, SettingsMapper.ToBinding(s).Trigger);

        s.Hotkey.Trigger = "doubleshift";
        var binding = SettingsMapper.ToBinding(s);
        Assert.Equal((HotkeyTrigger.KeyCombo, "T"), (binding.Trigger, binding.Key));
        Assert.Equal(HotkeyBinding.Default.Modifiers, binding.Modifiers);
    }

    [Fact]
    public void SyncBodyBuilder_BlankMemoIsAPlaceholderForOutlook_AndStaysForGoogle()
    {
        Assert.Equal("担当: 自分\n重要度: 3\n------------------\n(なし)\n------------------\n(TaskCatcherから登録)",
            SyncBodyBuilder.BuildOutlookBody("自分", 3, " "));
        Assert.Equal("担当: 自分\n重要度: 3\n--\n ", SyncBodyBuilder.BuildGoogleBody("自分", 3, " "));
    }
}
