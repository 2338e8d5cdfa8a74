/*
 * Collects email addresses and shares one presentation with all of them in a single request. Team
 * capability flags are fetched on load, or before Add or Send if that fetch hasn't finished. The
 * flags decide whether a new recipient must first match a stored contact with a US state. When
 * that rule is on, Add looks the address up, lets QuickShareAudience choose an outcome, and may
 * open the contact editor before appending; Send checks the whole list again before calling the
 * API. The shared _busy flag and UpdateActions keep every command disabled while Add or Send is
 * waiting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;
using ZaltaNix.Views.Contacts;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content.Dialogs;

/// <summary>
/// Email recipients for QuickShare. Enter adds the typed address without
/// leaving the input; Send shares the presentation with every listed recipient.
/// </summary>
public partial class QuickShareDialog : FluentWindow
{
    private readonly PresentationEntity _presentation;
    private readonly ILogger<QuickShareDialog> _logger;
    /// <summary>
    /// Holds the recipients, and its Rows are bound to the list. Add returns false for an address
    /// that is already present.
    /// </summary>
    private readonly QuickShareRecipientList _audience = new();
    /// <summary>
    /// Set after the first fetch ends, even if it failed, so later calls skip the service.
    /// </summary>
    private bool _capsLoaded;
    /// <summary>
    /// True while Add or Send is waiting. It blocks re-entry and drives UpdateActions.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// When false, any valid new address is appended with no contact lookup. It also stays false if
    /// the flags can't be loaded.
    /// </summary>
    private bool _requiresUsState;
    /// <summary>
    /// Assumed true until the team flags have loaded.
    /// </summary>
    private bool _canCreateContacts = true;
    /// <summary>
    /// The null-name message is used until the flags load, or for good if loading fails.
    /// </summary>
    private string _crmDeniedMessage = UserContactCreateAccess.ContactMustComeFromCrmMessage(null);

    public QuickShareDialog(PresentationEntity presentation)
    {
        _presentation = presentation;
        _logger = App.GetService<ILogger<QuickShareDialog>>();
        InitializeComponent();
        RecipientList.ItemsSource = _audience.Rows;
        // Focus moves to the email box only after the flag fetch ends. EnsureCapabilitiesAsync
        // catches its own errors, so this always happens.
        Loaded += async (_, _) =>
        {
            await EnsureCapabilitiesAsync();
            EmailBox.Focus();
        };
    }

    private void EmailBox_TextChanged(object? sender, TextChangedEventArgs e) => UpdateAddEnabled();

    private void EmailBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter acts as Add only when Add is enabled, which means idle with a valid address.
        // Marking the key handled stops it from routing further.
        if (e.Key != Key.Enter || !AddEmailButton.IsEnabled) return;
        e.Handled = true;
        AddEmail_Click(sender, e);
    }

    private async Task EnsureCapabilitiesAsync()
    {
        if (_capsLoaded) return;
        try
        {
            var caps = await App.GetService<ITeamCapabilitiesService>().GetAsync();
            _requiresUsState = caps.UserContactUsStateRequired;
            _canCreateContacts = caps.CanCreateContacts;
            _crmDeniedMessage = UserContactCreateAccess.ContactMustComeFromCrmMessage(caps.CrmDisplayName);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Quick Share team flags unavailable");
            // After a failure, _canCreateContacts and the CRM message keep their defaults. The
            // US-state rule counts as off, so Add skips the lookup.
            _requiresUsState = false;
        }
        _capsLoaded = true;
    }

    /// <summary>
    /// Address syntax and duplicates are checked before going busy, so these errors need no network
    /// call.
    /// </summary>
    private async void AddEmail_Click(object sender, RoutedEventArgs e)
    {
        if (_busy || !AddEmailButton.IsEnabled) return;
        var email = (EmailBox.Text ?? string.Empty).Trim();
        if (!ValidationHelper.IsValidEmail(email))
        {
            ShowError("Check recipients", "Enter a valid email address.");
            return;
        }
        if (_audience.Contains(email))
        {
            ShowError("Check recipients", QuickShareFeedback.AlreadyAdded(email));
            return;
        }

        _busy = true;
        UpdateActions();
        try
        {
            // The Loaded handler may still be fetching. If _capsLoaded isn't set yet, this call
            // fetches the flags itself.
            await EnsureCapabilitiesAsync();
            if (!_requiresUsState)
            {
                AppendRecipient(email);
                // Returning inside try still runs the finally block, which re-enables controls and
                // puts focus back in the email box.
                return;
            }

            UserContactEntity? local;
            try
            {
                // A failed lookup stops the add with a retry message. It does not add the address
                // unchecked.
                local = await App.GetService<UserContactDataService>().FindByEmailAsync(email);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Quick Share contact lookup failed for {Email}", email);
                ShowError("Check recipients", "Couldn't add that contact. Try again.");
                return;
            }

            await ApplyAddDecisionAsync(local, email);
        }
        finally
        {
            _busy = false;
            UpdateActions();
            EmailBox.Focus();
        }
    }

    private async Task ApplyAddDecisionAsync(UserContactEntity? local, string email)
    {
        // True is passed because this path only runs when a US state is required. The kinds mean:
        // add now, refuse, create a new contact, or edit the one found.
        var decision = QuickShareAudience.DecideAdd(true, _canCreateContacts, local);
        switch (decision.Kind)
        {
            case QuickShareAudience.AddKind.Add:
                AppendRecipient(email);
                return;
            case QuickShareAudience.AddKind.DenyCreate:
                ShowError("Check recipients", _crmDeniedMessage);
                return;
            case QuickShareAudience.AddKind.OpenCreate:
                ShowError("Check recipients", decision.Notice ?? "Enter a US state before adding this contact.");
                // A new contact starts with the typed address filled in. That address is also the
                // fallback if the saved contact has no email.
                await CommitEditorAsync(null, email, email);
                return;
            case QuickShareAudience.AddKind.OpenEdit:
                ShowError("Check recipients", decision.Notice ?? "Enter a US state before adding this contact.");
                // An existing contact opens as stored, with no email filled in. The typed address
                // is only the fallback.
                await CommitEditorAsync(local, null, email);
                return;
        }
    }

    private async Task CommitEditorAsync(UserContactEntity? contact, string? prepopulatedEmail, string fallbackEmail)
    {
        var saved = ShowEditor(contact, prepopulatedEmail);
        if (!QuickShareAudience.ShouldCommitSave(_requiresUsState, saved)) return;
        var email = string.IsNullOrWhiteSpace(saved!.Email) ? fallbackEmail : saved.Email!.Trim();
        AppendRecipient(email);
    }

    private UserContactEntity? ShowEditor(UserContactEntity? contact, string? prepopulatedEmail)
    {
        var dialog = new EditContactDialog(contact, prepopulatedEmail) { Owner = this };
        // Cancel, or any result other than true, gives null.
        return dialog.ShowDialog() == true ? dialog.SavedContact : null;
    }

    private void AppendRecipient(string email)
    {
        // This can fail even after the check in AddEmail_Click when the editor saved a different,
        // already listed email.
        if (!_audience.Add(email))
        {
            ShowError("Check recipients", QuickShareFeedback.AlreadyAdded(email));
            return;
        }
        ClearError();
        EmailBox.Text = string.Empty;
        RefreshRecipients();
    }

    private void RemoveRecipient_Click(object sender, RoutedEventArgs e)
    {
        // Each remove button sits inside a row template, so the row comes from the button's
        // DataContext.
        if (sender is not FrameworkElement element || element.DataContext is not QuickShareRecipientList.Row row)
            return;
        _audience.Remove(row.Email);
        RefreshRecipients();
    }

    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        _busy = true;
        UpdateActions();
        // The button is swapped for a progress ring for the whole attempt. The finally block swaps
        // them back even after an early return.
        SendButton.Visibility = Visibility.Collapsed;
        SendRing.Visibility = Visibility.Visible;
        try
        {
            await EnsureCapabilitiesAsync();
            if (_audience.Count == 0)
            {
                ShowError("Check recipients", "Add at least one recipient.");
                return;
            }
            ClearError();

            if (_requiresUsState)
            {
                // With the US-state rule on, every recipient is checked against stored contacts. A
                // non-null message is shown and the send stops.
                var list = new List<string>(_audience.Count);
                _audience.CopyEmails(list);
                var block = await QuickShareAudience.BlockMessageAsync(
                    App.GetService<UserContactDataService>(), list, requiresUsState: true, _logger);
                if (block != null)
                {
                    ShowError("Check recipients", block);
                    return;
                }
            }

            // Exceptions from this call or from the check above land in the catch and are turned
            // into a network-aware message.
            await App.GetService<IZaltaNixApi>().QuickShareAsync(new QuickShareRequest
            {
                PresentationIds = new List<int> { _presentation.Id },
                ShareTemplateId = _presentation.ShareTemplateId,
                Recipients = ToRecipients()
            });
            QuickShareFeedback.TryAcceptDialog(this);
            // The count comes from the list size, so three recipients give SuccessMessage(3).
            App.GetService<ITransientSuccessFeedback>()
                .ShowSuccess(QuickShareFeedback.SuccessMessage(_audience.Count), "Quick Share");
        }
        catch (Exception ex)
        {
            ShowError("Couldn't send",
                UserFacingNetworkMessage.ForFailure(ex, QuickShareFeedback.SendFailed(ex.Message)));
        }
        finally
        {
            _busy = false;
            UpdateActions();
            SendButton.Visibility = Visibility.Visible;
            SendRing.Visibility = Visibility.Collapsed;
        }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
        => QuickShareFeedback.TrySetDialogResult(this, false);

    private void ShowError(string title, string message)
    {
        ErrorBar.Title = title;
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    private void ClearError() => ErrorBar.IsOpen = false;

    /// <summary>
    /// One idle-vs-busy snapshot so no command reopens while Add/Send is mid-flight.
    /// </summary>
    private void UpdateAddEnabled() => UpdateActions();

    /// <summary>
    /// Add needs idle plus a valid address in the box. Send needs idle plus at least one recipient.
    /// Cancel, the input and the list only need idle.
    /// </summary>
    private void UpdateActions()
    {
        var idle = !_busy;
        CancelButton.IsEnabled = idle;
        EmailBox.IsEnabled = idle;
        RecipientList.IsEnabled = idle;
        AddEmailButton.IsEnabled = idle && ValidationHelper.IsValidEmail(EmailBox.Text);
        SendButton.IsEnabled = idle && _audience.Count > 0;
    }

    private void RefreshRecipients()
    {
        var count = _audience.Count;
        RecipientSection.Visibility = count == 0 ? Visibility.Collapsed : Visibility.Visible;
        RecipientCountBadge.Value = count.ToString();
        UpdateActions();
        // Screen readers hear "1 recipient" or, for example, "3 recipients". Zero gives "0
        // recipients", but the section is hidden then.
        AutomationProperties.SetName(RecipientHeader,
            count == 1 ? "1 recipient" : $"{count} recipients");
    }

    private List<QuickShareRecipient> ToRecipients()
    {
        // Each row becomes a request recipient carrying only its email, in list order.
        var list = new List<QuickShareRecipient>(_audience.Count);
        foreach (var row in _audience.Rows)
            list.Add(new QuickShareRecipient { Email = row.Email });
        return list;
    }
}
