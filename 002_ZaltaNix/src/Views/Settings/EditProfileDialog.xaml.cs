/*
 * Edits the user's profile in a modal window; data and photo work is left to EditProfileViewModel,
 * and this code handles only the window's side. Loading starts the view model and a camera probe.
 * The photo button opens a menu of take, choose and delete actions, which feed a local preview
 * into the view model. Save runs the save command behind an overlay. Two flags coordinate closing:
 * _saveInProgress blocks any close while a save is running, and _allowClose lets the final close
 * through after a save or a confirmed discard.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.Localization;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Settings;

public sealed partial class EditProfileDialog : FluentWindow
{
    public ViewModels.EditProfileViewModel ViewModel { get; }

    private bool _allowClose;
    private bool _saveInProgress;

    public EditProfileDialog()
    {
        InitializeComponent();
        ViewModel = App.GetService<ViewModels.EditProfileViewModel>();
        DataContext = ViewModel;
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unsubscribed at once, so initialization runs only on the first Loaded.
        Loaded -= OnLoaded;
        // The probe is not awaited, so it runs alongside InitializeAsync. Any exception from it
        // counts as no camera.
        _ = ProbeCameraAsync();
        await ViewModel.InitializeAsync();
        ShowErrorIfAny();
        FirstNameBox.Focus();
    }

    private async Task ProbeCameraAsync()
    {
        try
        {
            ViewModel.IsCameraAvailable = await CameraDeviceProbe.IsAvailableAsync();
        }
        catch
        {
            ViewModel.IsCameraAvailable = false;
        }
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        _saveInProgress = true;
        SavingOverlay.Visibility = Visibility.Visible;
        try
        {
            await ViewModel.SaveProfileCommand.ExecuteAsync(null);
        }
        finally
        {
            SavingOverlay.Visibility = Visibility.Collapsed;
            _saveInProgress = false;
        }

        // On error the window stays open with the error bar shown, so the user can retry.
        if (ViewModel.HasError)
        {
            ShowErrorIfAny();
            return;
        }

        // Lets the closing handler return early for this close.
        _allowClose = true;
        DialogResult = true;
        Close();
    }

    private void PhotoButton_Click(object sender, RoutedEventArgs e)
    {
        // Take photo requires a detected camera — hidden, not just disabled.
        TakePhotoItem.Visibility = ViewModel.IsCameraAvailable ? Visibility.Visible : Visibility.Collapsed;

        // Delete only applies when there is a saved photo to delete.
        Visibility deleteAction = ViewModel.HasSavedProfilePhoto ? Visibility.Visible : Visibility.Collapsed;
        DeletePhotoItem.Visibility = deleteAction;
        DeletePhotoSeparator.Visibility = deleteAction;

        // Menu item visibility is recomputed on each click, so it reflects the current camera
        // availability and saved photo.
        System.Windows.Controls.ContextMenu menu = PhotoActionsMenu;
        menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
        menu.PlacementTarget = PhotoButton;
        menu.IsOpen = true;
    }

    private void TakePhoto_Click(object sender, RoutedEventArgs e)
    {
        PhotoActionsMenu.IsOpen = false;

        // Never auto-start the camera — the user sees the capture window
        // (preview + capture + cancel).
        var capture = new ProfilePhotoCaptureWindow { Owner = Window.GetWindow(this) };
        // The pattern rejects both a null and an empty byte array, so a cancelled or empty capture
        // leaves the preview unchanged.
        if (capture.ShowDialog() != true || capture.JpegBytes is not { Length: > 0 } jpeg)
            return;

        ViewModel.SetLocalPreview(jpeg);
    }

    private async void ChoosePhoto_Click(object sender, RoutedEventArgs e)
    {
        PhotoActionsMenu.IsOpen = false;

        var dialog = new OpenFileDialog
        {
            Filter = Strings.EditProfile_ChooseFilter,
            Title = Strings.EditProfile_ChoosePhoto
        };
        if (dialog.ShowDialog(Window.GetWindow(this)) != true)
            return;

        try
        {
            var path = dialog.FileName;
            // InvokeAsync runs the read and encode as a dispatcher operation on this window's
            // thread. An exception from opening or encoding surfaces at the await and is reported
            // as an encoding failure.
            var jpeg = await Dispatcher.InvokeAsync(() =>
            {
                using var file = File.OpenRead(path);
                return ProfilePhotoJpeg.Encode(file);
            });

            ViewModel.SetLocalPreview(jpeg);
        }
        catch (Exception)
        {
            ViewModel.SetError(Strings.EditProfile_EncodeFailed);
            ShowErrorIfAny();
        }
    }

    private async void DeletePhoto_Click(object sender, RoutedEventArgs e)
    {
        PhotoActionsMenu.IsOpen = false;
        await ViewModel.DeleteSavedPhotoCommand.ExecuteAsync(null);
        ShowErrorIfAny();
    }

    private void ShowErrorIfAny()
    {
        if (!ViewModel.HasError)
        {
            ErrorBar.IsOpen = false;
            return;
        }

        // Falls back to the generic update-failed text when the view model has no message.
        ErrorBar.Message = ViewModel.ErrorMessage ?? Strings.EditProfile_UpdateFailed;
        ErrorBar.IsOpen = true;
    }

    private async void OnClosing(object? sender, CancelEventArgs e)
    {
        // A close after a successful save or a confirmed discard passes straight through.
        if (_allowClose || DialogResult == true)
            return;

        if (_saveInProgress)
        {
            // An in-flight save is finishing — never leave it
            // orphaned by closing the window under it.
            e.Cancel = true;
            return;
        }

        if (!ViewModel.HasChanges)
        {
            // With no edits the close proceeds, but any unsaved photo preview is still dropped.
            ViewModel.DiscardLocalPhotoPreview();
            return;
        }

        // Cancel has to be set before the await, because the close is decided when the handler
        // yields. The window is closed again below once the user confirms.
        e.Cancel = true;

        // When the user picks Cancel, returning here keeps the dialog open with its edits.
        if (!await AppDialogs.ShowConfirmOnHostAsync(
                DialogHost,
                Strings.EditProfile_DiscardTitle,
                Strings.EditProfile_DiscardMessage,
                Strings.EditProfile_Discard,
                Strings.Common_Cancel))
            return;

        ViewModel.DiscardLocalPhotoPreview();

        _allowClose = true;
        DialogResult = false;
        Close();
    }
}
