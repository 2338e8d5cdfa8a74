/*
 * A modal template picker that lists the SMS templates on load; picking one puts the resulting
 * text in RenderedContent and closes with DialogResult true. A template with a shared-link tag
 * first asks for a presentation through PresentationPickerDialog, but only when shareable
 * presentations exist. Without a contact id the raw template content is returned. Otherwise
 * MessagingService renders the template for that contact and presentation. _busy blocks further
 * picks while one is being applied.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Messaging;

public sealed partial class TemplatePickerDialog : FluentWindow
{
    public string? RenderedContent { get; private set; }

    private readonly MessagingService _messaging;
    /// <summary>
    /// When this is null there is no contact, and a pick returns the unrendered template text.
    /// </summary>
    private readonly int? _sinchContactId;
    /// <summary>
    /// Stays true for the whole of ApplyAsync, so clicks made during its awaits are ignored.
    /// </summary>
    private bool _busy;

    public TemplatePickerDialog(int? sinchContactId)
    {
        InitializeComponent();
        _sinchContactId = sinchContactId;
        _messaging = App.GetService<MessagingService>();
        Loaded += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        LoadingRing.Visibility = Visibility.Visible;
        TemplateList.Visibility = Visibility.Collapsed;
        EmptyPanel.Visibility = Visibility.Collapsed;

        try
        {
            var templates = await _messaging.GetTemplatesAsync();
            TemplateList.ItemsSource = templates;
            var hasTemplates = templates.Count > 0;
            EmptyPanel.Visibility = hasTemplates ? Visibility.Collapsed : Visibility.Visible;
            TemplateList.Visibility = hasTemplates ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            ErrorBar.Message = UserFacingNetworkMessage.ForFailure(ex, "Could not load templates.");
            ErrorBar.IsOpen = true;
            // On failure the empty panel shows next to the error bar, and the template list stays
            // collapsed.
            EmptyPanel.Visibility = Visibility.Visible;
        }
        finally
        {
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private async void TemplateList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_busy || TemplateList.SelectedItem is not Data.Entities.SinchTemplateEntity item)
            return;

        await ApplyAsync(item);
    }

    private async Task ApplyAsync(Data.Entities.SinchTemplateEntity template)
    {
        _busy = true;
        LoadingRing.Visibility = Visibility.Visible;
        TemplateList.IsEnabled = false;
        ErrorBar.IsOpen = false;

        try
        {
            int? presentationId = null;
            if (template.HasSharedLinkTag)
            {
                var presentations = await _messaging.GetShareablePresentationsAsync();
                // When no presentations can be shared, rendering goes ahead with presentationId
                // null.
                if (presentations.Count > 0)
                {
                    var picker = new PresentationPickerDialog(presentations) { Owner = this };
                    // Cancelling the presentation picker ends this pick and leaves the dialog
                    // open. The finally block still resets _busy and the list.
                    if (picker.ShowDialog() != true)
                        return;
                    presentationId = picker.SelectedId;
                }
            }

            // For example, with _sinchContactId null the template's Content is returned exactly as
            // stored.
            if (_sinchContactId is not { } contactId)
            {
                RenderedContent = template.Content;
                DialogResult = true;
                Close();
                return;
            }

            var rendered = await _messaging.RenderTemplateAsync(
                template.Id, contactId, presentationId);
            // A null or empty rendering counts as a failure, and the dialog stays open.
            if (string.IsNullOrEmpty(rendered))
            {
                ErrorBar.Message = "Failed to apply template.";
                ErrorBar.IsOpen = true;
                return;
            }

            RenderedContent = rendered;
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            ErrorBar.Message = UserFacingNetworkMessage.ForFailure(ex, "Failed to apply template.");
            ErrorBar.IsOpen = true;
        }
        finally
        {
            // This is reset in finally, so every exit path, including the cancel return, allows
            // another pick.
            _busy = false;
            LoadingRing.Visibility = Visibility.Collapsed;
            TemplateList.IsEnabled = true;
        }
    }
}
