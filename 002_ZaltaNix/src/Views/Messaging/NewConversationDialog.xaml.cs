/*
 * A modal picker for starting an SMS conversation. On load it fetches the contacts
 * (GetOrSyncContactsAsync) and the opt-in registration URL concurrently, shows that URL as a QR
 * code and lists the contacts, filtered by name as the user types. Picking a contact reuses that
 * contact's existing conversation or creates one, stores it in CreatedConversation and closes with
 * DialogResult true. LoadAsync sets _all and _loadNetworkFailed, and ApplyFilter reads them to
 * choose between the load-error, no-contacts and no-match messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.Messaging;
using ZaltaNix.Services;
using QRCoder;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Messaging;

public partial class NewConversationDialog : FluentWindow
{
    /// <summary>
    /// Stays null until a pick succeeds. It is set just before DialogResult becomes true.
    /// </summary>
    public SinchConversationEntity? CreatedConversation { get; private set; }

    private readonly MessagingService _messaging;
    /// <summary>
    /// The full, unfiltered contact list. ApplyFilter always filters from this list, never from the
    /// one on screen.
    /// </summary>
    private List<SinchContactEntity> _all = new();
    /// <summary>
    /// True when the contact fetch reports a network failure or loading throws. Together with an
    /// empty _all, it shows the load error instead of an empty-list text.
    /// </summary>
    private bool _loadNetworkFailed;
    /// <summary>
    /// A null or blank value hides the opt-in card and makes CopyLink_Click do nothing.
    /// </summary>
    private string? _registrationUrl;

    public NewConversationDialog()
    {
        InitializeComponent();
        _messaging = App.GetService<MessagingService>();
        Loaded += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        LoadingRing.Visibility = Visibility.Visible;
        ContactList.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;
        ErrorBar.IsOpen = false;

        try
        {
            // Started without awaiting so that the URL request runs while the contacts load. It is
            // awaited after the contacts arrive.
            var registrationTask = _messaging.GetRegistrationUrlAsync();
            var (contacts, networkFailed) = await _messaging.GetOrSyncContactsAsync();
            _all = contacts;
            _loadNetworkFailed = networkFailed;
            _registrationUrl = await registrationTask;
            ApplyRegistration();
            // An empty filter shows every contact and sets the right empty or error text.
            ApplyFilter(string.Empty);
        }
        catch (Exception ex)
        {
            _loadNetworkFailed = true;
            // Cleared so that later searches through ApplyFilter keep showing the load-failure
            // state.
            _all = [];
            ErrorBar.Message = UserFacingNetworkMessage.ForFailure(
                ex, "Could not load SMS contacts. Check your connection and try again.");
            ErrorBar.IsOpen = true;
            EmptyText.Visibility = Visibility.Visible;
            EmptyText.Text = "Contacts could not be loaded.";
        }
        finally
        {
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private void ApplyRegistration()
    {
        if (string.IsNullOrWhiteSpace(_registrationUrl))
        {
            OptInCard.Visibility = Visibility.Collapsed;
            return;
        }

        OptInCard.Visibility = Visibility.Visible;

        try
        {
            using var generator = new QRCodeGenerator();
            // ECC level Q lets a scanner read the code with part of it damaged. GetGraphic(10)
            // draws 10 pixels per module.
            using var data = generator.CreateQrCode(_registrationUrl, QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new BitmapByteQRCode(data);
            var png = qrCode.GetGraphic(10);

            using var stream = new MemoryStream(png);
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image stays valid after the
            // using block disposes the stream. Freeze makes the bitmap immutable.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            image.Freeze();
            QrImage.Source = image;
        }
        catch
        {
            // If encoding fails, the card stays visible without an image instead of failing the
            // whole load.
            QrImage.Source = null;
        }
    }

    private void ApplyFilter(string filter)
    {
        IEnumerable<SinchContactEntity> matches = _all;
        if (!string.IsNullOrWhiteSpace(filter))
            matches = matches.Where(c => ConversationDisplay.MatchesName(c.Name, filter));

        var list = matches.ToList();
        ContactList.ItemsSource = list;
        ContactList.Visibility = list.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptyText.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // A load failure with no contacts overrides the normal texts and keeps the error bar open
        // on every search.
        if (_loadNetworkFailed && _all.Count == 0)
        {
            EmptyText.Text = "Contacts could not be loaded.";
            ErrorBar.Message = $"{UserFacingNetworkMessage.GenericNetwork} Could not load SMS contacts.";
            ErrorBar.IsOpen = true;
            return;
        }

        // When contacts are present, the error bar closes even if the network part of the load
        // failed.
        ErrorBar.IsOpen = false;
        if (_all.Count == 0)
        {
            // With no contacts at all, the message depends on whether an opt-in link is on offer.
            EmptyText.Text = string.IsNullOrWhiteSpace(_registrationUrl)
                ? "No Sinch contacts are available. Contacts must opt in to receive SMS messages."
                : Strings.Messaging_NoOptIn;
        }
        else
        {
            EmptyText.Text = "No matching contacts.";
        }
    }

    private void SearchBox_TextChanged(object sender, RoutedEventArgs e)
    {
        if (sender is AutoSuggestBox box)
            ApplyFilter(box.Text ?? string.Empty);
    }

    /// <summary>
    /// Both the activate and mouse-up handlers go through SelectAsync, which ignores a null
    /// selection.
    /// </summary>
    private async void ContactList_Activate(object sender, MouseButtonEventArgs e)
        => await SelectAsync(ContactList.SelectedItem as SinchContactEntity);

    private async void ContactList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (ContactList.SelectedItem is SinchContactEntity contact)
            await SelectAsync(contact);
    }

    private async Task SelectAsync(SinchContactEntity? contact)
    {
        if (contact == null)
            return;

        LoadingRing.Visibility = Visibility.Visible;
        // The list is disabled during the lookup, so a second click cannot start another request.
        ContactList.IsEnabled = false;

        try
        {
            // An existing conversation for the contact is reused before a new one is created, so
            // picking the same contact again returns the same conversation.
            var existing = await _messaging.FindConversationBySinchContactIdAsync(contact.Id);
            if (existing != null)
            {
                CreatedConversation = existing;
                DialogResult = true;
                Close();
                return;
            }

            var created = await _messaging.CreateConversationAsync(contact.Id);
            // A null result means creation failed without an exception. The dialog stays open so
            // the user can retry.
            if (created == null)
            {
                ErrorBar.Message = "Could not start a conversation. Check your connection, or the contact may need to opt in to SMS.";
                ErrorBar.IsOpen = true;
                return;
            }

            CreatedConversation = created;
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            ErrorBar.Message = UserFacingNetworkMessage.ForFailure(
                ex, "Could not start a conversation. Check your connection and try again.");
            ErrorBar.IsOpen = true;
        }
        finally
        {
            LoadingRing.Visibility = Visibility.Collapsed;
            ContactList.IsEnabled = true;
        }
    }

    private void CopyLink_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_registrationUrl))
            return;

        Clipboard.SetText(_registrationUrl);
        App.GetService<ITransientSuccessFeedback>().ShowSuccess("Link copied");
    }
}
