/*
 * Summarizes a compose session's draft for a confirmation dialog and lets the user either send at
 * once or pick a day and a time slot to schedule the email. The constructor reads the draft once
 * into read-only summary strings and builds the day list from SendEmailComposeScheduleOptions.
 * Changes to IsScheduling, SelectedDay, SelectedSlot or IsSending run partial hooks that
 * re-announce every derived property, and picking a day also rebuilds the slot list and clears the
 * slot. BuildPrimaryRequest turns the current mode into a request through
 * SendEmailComposeCampaignPayload and throws in scheduling mode unless both a day and a slot are
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Requests;

namespace ZaltaNix.ViewModels;

/// <summary>State for the compose send dialog, which sends now or schedules the email.</summary>
public sealed partial class SendEmailComposeSendDialogViewModel : ObservableObject
{
    public const string SendNowLabel = "Send Now";
    public const string ScheduleLabel = "Schedule Email";
    public const string SendNowAutomationId = "SendEmailComposeSendConfirm";
    public const string ScheduleAutomationId = "SendEmailComposeScheduleConfirm";

    private readonly SendEmailComposeSession _session;
    private readonly SendEmailComposeScheduleOptions _scheduleOptions;

    public SendEmailComposeSendDialogViewModel(
        SendEmailComposeSession session,
        bool scheduleEmailsEnabled = false)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        ScheduleEmailsEnabled = scheduleEmailsEnabled;
        _scheduleOptions = new SendEmailComposeScheduleOptions();

        var dayOptions = _scheduleOptions.DayOptions;
        // A first day with no time slots is dropped so the picker does not open on a day that
        // can't be completed; only the first day is checked, and a later day with no slots stays
        // in the list.
        if (dayOptions.Count > 0 && _scheduleOptions.TimeSlots(dayOptions[0]).Count == 0)
        {
            dayOptions = dayOptions.Skip(1).ToList();
        }

        DayOptions = dayOptions
            .Select(d => new ScheduleDayOption(d, SendEmailComposeScheduleOptions.DayLabel(d)))
            .ToList();

        ScheduleCaption = "Times are shown in " + _scheduleOptions.TimeZoneDisplayName + "."
            + Environment.NewLine
            + "You can schedule an email up to 90 days in the future.";

        var draft = session.Draft;
        RecipientsSummary = SendEmailComposeToSummary.ForSendDialog(session);
        TemplateName = draft.SelectedTemplate?.Name ?? "—";
        SubjectSummary = draft.Subject;
        LinksSummary = BuildLinksSummary(draft);
        // Shown only when no lists are attached and there are at least two recipients: 0 lists and
        // 3 recipients shows it, while 1 recipient or any attached list gives null.
        MultiRecipientFooter = draft.AttachedLists.Count == 0 && draft.Recipients.Count > 1
            ? "These recipients will be added to a new list."
            : null;
    }

    public string RecipientsSummary { get; }
    public string TemplateName { get; }
    public string SubjectSummary { get; }
    public string? LinksSummary { get; }
    /// <summary>
    /// True only for non-empty text, so a null summary hides the row.
    /// </summary>
    public bool HasLinksSummary => !string.IsNullOrEmpty(LinksSummary);
    public string? MultiRecipientFooter { get; }
    public bool HasMultiRecipientFooter => !string.IsNullOrEmpty(MultiRecipientFooter);

    public bool ScheduleEmailsEnabled { get; }
    public IReadOnlyList<ScheduleDayOption> DayOptions { get; }
    public string ScheduleCaption { get; }

    [ObservableProperty]
    public partial bool NotifyBounces { get; set; }

    [ObservableProperty]
    public partial bool IsScheduling { get; set; }

    [ObservableProperty]
    public partial ScheduleDayOption? SelectedDay { get; set; }

    [ObservableProperty]
    public partial ScheduleSlotOption? SelectedSlot { get; set; }

    /// <summary>
    /// Stays empty until a day is chosen; RebuildSlots fills it.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<ScheduleSlotOption> SlotOptions { get; set; } = [];

    [ObservableProperty]
    public partial bool IsSending { get; set; }

    public string PrimaryActionText =>
        IsScheduling ? ScheduleLabel : SendNowLabel;

    public string PrimaryActionAutomationId =>
        IsScheduling ? ScheduleAutomationId : SendNowAutomationId;

    public bool HasCompleteSchedule => SelectedDay is not null && SelectedSlot is not null;
    public bool CanPickTime => SelectedDay is not null;
    public bool ShowDatePlaceholder => SelectedDay is null;
    public bool ShowTimePlaceholder => SelectedSlot is null;
    /// <summary>
    /// Sending now needs only that no send is running; scheduling also needs a day and a slot, so
    /// scheduling with a day but no slot gives false.
    /// </summary>
    public bool CanPrimaryAction => !IsSending && (!IsScheduling || HasCompleteSchedule);

    /// <summary>
    /// Callers should check CanPrimaryAction first, because scheduling mode without a full schedule
    /// throws from ResolveScheduleTime.
    /// </summary>
    public BuildAndSendCampaignRequest BuildPrimaryRequest()
    {
        if (IsScheduling)
        {
            var when = ResolveScheduleTime();
            return SendEmailComposeCampaignPayload.Schedule(_session.Draft, when, sendFailureNotifications: NotifyBounces);
        }

        return SendEmailComposeCampaignPayload.SendNow(_session.Draft, sendFailureNotifications: NotifyBounces);
    }

    partial void OnIsSchedulingChanged(bool value) => NotifyPrimaryAction();

    /// <summary>
    /// Slots are rebuilt before the notification so that ShowTimePlaceholder and CanPrimaryAction
    /// reflect the cleared slot.
    /// </summary>
    partial void OnSelectedDayChanged(ScheduleDayOption? value)
    {
        RebuildSlots();
        NotifyPrimaryAction();
    }

    partial void OnSelectedSlotChanged(ScheduleSlotOption? value) => NotifyPrimaryAction();

    partial void OnIsSendingChanged(bool value) => NotifyPrimaryAction();

    /// <summary>
    /// These derived getters have no backing fields and raise no events of their own, so each is
    /// announced here by name; a new derived property left out of this list would leave bindings
    /// stale.
    /// </summary>
    private void NotifyPrimaryAction()
    {
        OnPropertyChanged(nameof(HasCompleteSchedule));
        OnPropertyChanged(nameof(CanPickTime));
        OnPropertyChanged(nameof(ShowDatePlaceholder));
        OnPropertyChanged(nameof(ShowTimePlaceholder));
        OnPropertyChanged(nameof(CanPrimaryAction));
        OnPropertyChanged(nameof(PrimaryActionText));
        OnPropertyChanged(nameof(PrimaryActionAutomationId));
    }

    private void RebuildSlots()
    {
        if (SelectedDay is null)
        {
            SlotOptions = [];
            SelectedSlot = null;
            return;
        }

        SlotOptions = _scheduleOptions.TimeSlots(SelectedDay.Day)
            .Select(t => new ScheduleSlotOption(t, SendEmailComposeScheduleOptions.TimeLabel(t)))
            .ToList();
        // The slot is cleared on every day change, so a time picked for the previous day is not
        // carried over even when the new day offers the same time.
        SelectedSlot = null;
    }

    private DateTimeOffset ResolveScheduleTime()
    {
        if (SelectedDay is null || SelectedSlot is null)
        {
            throw new InvalidOperationException("Select a date");
        }

        // Date drops any time-of-day already held in Day before the slot time is added.
        var localDay = SelectedDay.Day.Date;
        // A day plus a 14:30 slot gives 14:30 on that date, marked local, and the DateTimeOffset
        // takes the machine's local offset for that date.
        var local = DateTime.SpecifyKind(localDay.Add(SelectedSlot.Time), DateTimeKind.Local);
        return new DateTimeOffset(local);
    }

    private static string? BuildLinksSummary(SendEmailComposeDraft draft)
    {
        var parts = new List<string>(2);
        if (draft.SelectedPresentations.Count > 0)
        {
            parts.Add(draft.SelectedPresentations.Count == 1
                ? draft.SelectedPresentations[0].Name
                : $"{draft.SelectedPresentations.Count} files");
        }

        if (draft.SelectedSpaces.Count > 0)
        {
            parts.Add(draft.SelectedSpaces.Count == 1
                ? draft.SelectedSpaces[0].Name
                : $"{draft.SelectedSpaces.Count} spaces");
        }

        // One presentation named Deck and three spaces give "Deck · 3 spaces"; with nothing
        // selected the result is null, which hides the links row.
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }
}

/// <summary>Display row for the schedule-send day picker.</summary>
public sealed record ScheduleDayOption(DateTime Day, string Label);

/// <summary>Display row for the schedule-send time picker.</summary>
public sealed record ScheduleSlotOption(TimeSpan Time, string Label);
