/*
 * Builds the share context menu for a presentation and opens the share dialogs that its items lead
 * to. The menu's items depend on the presentation's internal-use, link and email flags plus one
 * settings switch. Each item only wires a click handler, so nothing opens until the user picks an
 * entry. The dialogs are modal and block the caller until closed, and the Task-returning methods
 * do no awaiting and hand back already-completed tasks.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Views.Content.Dialogs;

namespace ZaltaNix.Helpers;

/// <summary>
/// Presentation share UI: share menu, email compose and QR dialog.
/// </summary>
public static class PresentationShareHelper
{
    /// <summary>Context menu with the share actions allowed for the presentation.</summary>
    public static Task<ContextMenu> BuildShareMenuAsync(PresentationEntity presentation, Window? owner)
    {
        var menu = new ContextMenu();
        // Internal-use presentations get an empty menu, whatever the link and email flags say.
        if (presentation.IsInternalUseOnly)
        {
            return Task.FromResult(menu);
        }

        var settings = App.GetService<Contracts.ISettingsService>();
        if (presentation.CanBeSharedViaLink)
        {
            var qr = new MenuItem { Header = "Create QR Code" };
            qr.Click += (_, _) => ShowQrDialog(presentation, owner);
            menu.Items.Add(qr);
        }

        if (presentation.CanBeSharedViaEmail)
        {
            var quick = new MenuItem { Header = "Quick Share…" };
            quick.Click += (_, _) => ShowQuickShareDialog(presentation, owner);
            menu.Items.Add(quick);

            // Send Email also needs this settings switch, while Quick Share above depends only on
            // the email flag.
            if (settings.SendEmailButtonEnabled)
            {
                var mail = new MenuItem { Header = "Send Email" };
                mail.Click += (_, _) =>
                {
                    // Email this presentation pre-selected on the compose page; fall back to
                    // the compose dialog when no window is available.
                    var page = (owner as DependencyObject) ?? Application.Current?.MainWindow;
                    // The compose page is reached through the owner, or through the main window
                    // when owner is null. The dialog branch runs only when both are missing, so it
                    // always receives a null owner.
                    if (page != null)
                    {
                        EmailComposeNavigation.OpenFromPage(
                            page,
                            new SendEmailComposePrefill { PresentationId = presentation.Id });
                    }
                    else
                    {
                        EmailComposeNavigation.OpenDialog(
                            owner,
                            TokenAuthUrl.ComposeEmailPathForPresentation(presentation.Id),
                            "Send Email");
                    }
                };
                menu.Items.Add(mail);
            }
        }

        return Task.FromResult(menu);
    }

    public static void ShowQuickShareDialog(PresentationEntity presentation, Window? owner)
    {
        var dialog = new QuickShareDialog(presentation)
        {
            Owner = owner
        };
        // ShowDialog blocks until the dialog closes, and a null owner leaves the dialog without a
        // parent window.
        dialog.ShowDialog();
    }

    public static void ShowQrDialog(PresentationEntity presentation, Window? owner)
    {
        var dialog = new QuickShareQrDialog(presentation)
        {
            Owner = owner
        };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Opens the QR dialog.
    /// </summary>
    public static Task ShowQrDialogAsync(PresentationEntity presentation, Window? owner)
    {
        ShowQrDialog(presentation, owner);
        return Task.CompletedTask;
    }
}
