/*
 * Holds the editable copy of the signed-in user's profile and photo for a WPF edit screen.
 * InitializeAsync fetches the user from the API, copies it into observable fields, takes a text
 * snapshot of those fields and then loads the saved photo through the image cache. Property-change
 * hooks validate fields and update initials as the user types, and HasChanges compares the live
 * snapshot to the stored one. A captured photo stays only in memory until SaveProfileAsync uploads
 * it before sending the field update. It then mirrors the result into the local database and
 * notifies the sidebar.
 */
using System.Collections.Generic;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace ZaltaNix.ViewModels;

public sealed partial class EditProfileViewModel : BaseViewModel
{
    private readonly IZaltaNixApi _api;
    private readonly ZaltaNixDbContext _dbContext;
    private readonly ImageCacheService _images;
    private readonly ILogger<EditProfileViewModel> _logger;
    /// <summary>
    /// JPEG bytes chosen by the user but not yet uploaded; null or empty means no pending
    /// replacement.
    /// </summary>
    private byte[]? _pendingJpeg;
    /// <summary>
    /// Last bitmap of the saved server photo, kept so that discarding a preview can restore it.
    /// </summary>
    private BitmapImage? _remotePhoto;
    /// <summary>
    /// Normalized URL of the saved server photo; a null or empty value means the profile has no
    /// saved photo.
    /// </summary>
    private string? _displayedRemotePhotoUrl;
    /// <summary>
    /// Stays false until the first snapshot is taken, so the field assignments in ApplyUser cannot
    /// count as edits.
    /// </summary>
    private bool _snapshotReady;
    [ObservableProperty]
    private string? _firstNameError;

    [ObservableProperty]
    private string? _lastNameError;

    [ObservableProperty]
    private string? _emailError;

    [ObservableProperty]
    private string? _calendarUrlError;

    [ObservableProperty]
    private BitmapImage? _photo;

    [ObservableProperty]
    private string _initials = "?";

    public int UserId { get; private set; }

    public bool HasPhoto => Photo != null;

    public bool HasPendingPhoto => _pendingJpeg is { Length: > 0 };

    public bool HasSavedProfilePhoto => !string.IsNullOrEmpty(_displayedRemotePhotoUrl);

    [ObservableProperty]
    private bool _isDeletingPhoto;

    [ObservableProperty]
    private bool _isCameraAvailable;

    /// <summary>
    /// A pending photo alone counts as a change; otherwise the joined field text is compared with
    /// the snapshot taken at load or after the last save.
    /// </summary>
    public bool HasChanges => HasPendingPhoto
        || (_snapshotReady && Snapshot() != _originalSnapshot);

    public string PhotoAutomationHint => HasSavedProfilePhoto
        ? Strings.EditProfile_PhotoHintWithDelete
        : Strings.EditProfile_PhotoHint;

    private string _originalSnapshot = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _firstName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _lastName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _email = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _phone = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _title = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _country = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _timezone = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _locale = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _calendarUrl = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _region = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _district = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasChanges))]
    private string _territory = string.Empty;

    public EditProfileViewModel(
        IZaltaNixApi api,
        ZaltaNixDbContext dbContext,
        ImageCacheService images,
        ILogger<EditProfileViewModel> logger)
    {
        _api = api;
        _dbContext = dbContext;
        _images = images;
        _logger = logger;
        Initials = "?";
    }

    /// <summary>
    /// The busy guard makes repeated calls a no-op while a load is running. Cancellation is
    /// swallowed without showing an error, and the busy flag is always cleared in finally.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        if (IsBusy)
        {
            return;
        }

        SetBusy(true);
        ClearError();

        try
        {
            _logger.LogInformation("Loading user profile for editing");

            var user = await _api.GetUserAsync(false);
            // GetUserAsync takes no token, so cancellation is checked only after it returns,
            // before any state is changed.
            cancellationToken.ThrowIfCancellationRequested();

            ApplyUser(user);
            // The snapshot is taken before the photo loads because the photo is not part of the
            // snapshot text.
            CaptureSnapshot();
            await LoadRemotePhotoAsync(cancellationToken);

            _logger.LogInformation("User profile loaded for editing");
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading user profile");
            SetError(Strings.EditProfile_LoadFailed);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Copies server values into the bound properties, turning null optional fields into empty
    /// strings so the snapshot and validators never see null. Each assignment fires change hooks,
    /// which also run validation and refresh the initials.
    /// </summary>
    private void ApplyUser(Models.Responses.UserResponse user)
    {
        UserId = user.Id;
        FirstName = user.FirstName;
        LastName = user.LastName;
        Email = user.Email;
        Phone = user.Phone ?? string.Empty;
        Title = user.Title ?? string.Empty;
        // Country arrives as a keyed map, and only its "id" entry is shown for editing.
        Country = user.Country?.GetValueOrDefault("id") ?? string.Empty;
        Timezone = user.Timezone ?? string.Empty;
        Locale = user.Locale ?? string.Empty;
        CalendarUrl = user.CalendarUrl ?? string.Empty;
        Region = user.Region ?? string.Empty;
        District = user.District ?? string.Empty;
        Territory = user.Territory ?? string.Empty;
        _displayedRemotePhotoUrl = SidebarProfileIdentity.PhotoUrl(user.PhotoUrl);
        RefreshPhotoFlags();
        RefreshInitials();
    }

    /// <summary>
    /// Loads the saved remote photo unless a pending replacement is being shown.
    /// </summary>
    private async Task LoadRemotePhotoAsync(CancellationToken cancellationToken)
    {
        var url = _displayedRemotePhotoUrl;
        // Skips the download when there is no saved photo or when the user has already picked a
        // replacement.
        if (string.IsNullOrEmpty(url) || HasPendingPhoto)
        {
            return;
        }

        try
        {
            var bitmap = await _images.GetDecodedBitmapAsync(url, ProfilePhotoJpeg.EditProfileDecodeWidth, cancellationToken);
            // Checked again after the await because SetLocalPreview can run during the download;
            // without it the remote bitmap would replace the user's preview.
            if (HasPendingPhoto)
            {
                return;
            }

            _remotePhoto = bitmap;
            Photo = bitmap;
        }
        catch (OperationCanceledException)
        {
            // Rethrown so that InitializeAsync's cancellation handler ends the load quietly.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Edit Profile remote photo load failed");
            // A failed load clears the photo only when no preview is on screen, so a pending
            // replacement stays visible.
            if (!HasPendingPhoto)
            {
                _remotePhoto = null;
                Photo = null;
            }
        }
    }

    private static bool IsValidEmail(string email) => ValidationHelper.IsValidEmail(email);

    private static bool IsValidUrl(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
               (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// Calls each change hook directly so that every validator runs even on fields the user never
    /// touched. The form is valid only when all four error properties end up null.
    /// </summary>
    private bool ValidateForm()
    {
        OnFirstNameChanged(FirstName);
        OnLastNameChanged(LastName);
        OnEmailChanged(Email);
        OnCalendarUrlChanged(CalendarUrl);

        return FirstNameError == null
               && LastNameError == null
               && EmailError == null
               && CalendarUrlError == null;
    }

    /// <summary>
    /// Uploads any pending photo first and stops if that upload fails, so the fields are never
    /// saved without the photo the user chose.
    /// </summary>
    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        if (!ValidateForm())
        {
            SetError(Strings.EditProfile_Validation);
            return;
        }

        SetBusy(true);
        ClearError();

        try
        {
            _logger.LogInformation("Updating user profile");

            var uploadedUrl = await UploadPendingPhotoAsync();
            // UploadPendingPhotoAsync returns null both when there is nothing to upload and when
            // it fails, so a null together with a pending photo means failure. It has already set
            // the error message, and finally still clears the busy flag.
            if (HasPendingPhoto && uploadedUrl is null)
            {
                return;
            }

            // Blank optional fields are sent as null rather than as empty strings. The three
            // required fields are trimmed only, since validation has already rejected blank
            // values.
            var request = new UserUpdateRequest
            {
                FirstName = FirstName.Trim(),
                LastName = LastName.Trim(),
                Email = Email.Trim(),
                Country = string.IsNullOrWhiteSpace(Country) ? null : Country.Trim(),
                Timezone = string.IsNullOrWhiteSpace(Timezone) ? null : Timezone.Trim(),
                Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                Title = string.IsNullOrWhiteSpace(Title) ? null : Title.Trim(),
                Locale = string.IsNullOrWhiteSpace(Locale) ? null : Locale,
                CalendarUrl = string.IsNullOrWhiteSpace(CalendarUrl) ? null : CalendarUrl.Trim(),
                Region = string.IsNullOrWhiteSpace(Region) ? null : Region.Trim(),
                District = string.IsNullOrWhiteSpace(District) ? null : District.Trim(),
                Territory = string.IsNullOrWhiteSpace(Territory) ? null : Territory.Trim()
            };

            var updatedUser = await _api.UpdateUserAsync(request);

            if (uploadedUrl is not null)
            {
                // Puts the newly uploaded URL on the response so that the local copy below stores
                // the photo that was just uploaded.
                updatedUser.PhotoUrl = uploadedUrl;
            }

            // Mirrors the server's answer into the local user row when one exists; with no row,
            // nothing is written locally.
            var user = await _dbContext.Users.FindAsync(updatedUser.Id);
            if (user != null)
            {
                user.FirstName = updatedUser.FirstName;
                user.LastName = updatedUser.LastName;
                user.Name = updatedUser.Name;
                user.Email = updatedUser.Email;
                user.Phone = updatedUser.Phone;
                user.Timezone = updatedUser.Timezone;
                user.Locale = updatedUser.Locale;
                user.Title = updatedUser.Title;
                user.Region = updatedUser.Region;
                user.District = updatedUser.District;
                user.Territory = updatedUser.Territory;
                if (uploadedUrl is not null)
                {
                    user.PhotoUrl = SidebarProfileIdentity.PersistPhotoUrl(uploadedUrl);
                }
                else if (updatedUser.PhotoUrl is not null)
                {
                    user.PhotoUrl = SidebarProfileIdentity.PersistPhotoUrl(updatedUser.PhotoUrl);
                }

                user.UpdatedAt = DateTime.UtcNow;
                await _dbContext.SaveChangesAsync();
            }

            if (uploadedUrl is not null)
            {
                _displayedRemotePhotoUrl = SidebarProfileIdentity.PhotoUrl(uploadedUrl);
                _pendingJpeg = null;
                // The preview now is the saved photo, so it becomes the image that a later discard
                // restores.
                _remotePhoto = Photo;
                RefreshPhotoFlags();
            }

            SidebarProfileIdentity.NotifyPhotoChanged();
            // Resets the baseline so HasChanges turns false after a successful save.
            CaptureSnapshot();
            _logger.LogInformation("User profile updated successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating user profile");
            SetError(Strings.EditProfile_UpdateFailed);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Shows a captured JPEG before the user saves it. The upload occurs only from SaveProfileAsync.
    /// </summary>
    public void SetLocalPreview(byte[] jpeg)
    {
        // Empty arrays are rejected because HasPendingPhoto treats a zero-length array as no
        // pending photo.
        ArgumentNullException.ThrowIfNull(jpeg);
        if (jpeg.Length == 0)
        {
            throw new ArgumentException("Image bytes are empty.", nameof(jpeg));
        }

        _pendingJpeg = jpeg;
        // If decoding fails, Photo becomes null, but the bytes stay pending and are still uploaded
        // on save.
        Photo = TryCreatePreview(jpeg);
        OnPropertyChanged(nameof(HasPendingPhoto));
        OnPropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Restores the saved remote image when no pending replacement was uploaded.
    /// </summary>
    public void DiscardLocalPhotoPreview()
    {
        // Returns to the last saved bitmap, or to no photo if none was loaded.
        _pendingJpeg = null;
        Photo = _remotePhoto;
        OnPropertyChanged(nameof(HasPendingPhoto));
        OnPropertyChanged(nameof(HasChanges));
    }

    [RelayCommand]
    private async Task DeleteSavedPhotoAsync()
    {
        // With no saved photo there is nothing on the server to delete, so the command only drops
        // a pending preview.
        if (!HasSavedProfilePhoto)
        {
            DiscardLocalPhotoPreview();
            return;
        }

        // Blocks overlapping deletes and deletes during a load or save, both of which set the busy
        // flag.
        if (IsDeletingPhoto || IsBusy)
        {
            return;
        }

        IsDeletingPhoto = true;
        ClearError();
        try
        {
            // The URL is read before the API call so its cache entry can be evicted once the
            // server delete succeeds.
            var previousUrl = _displayedRemotePhotoUrl;
            await _api.DeleteUserPhotoAsync(UserId);
            if (!string.IsNullOrEmpty(previousUrl))
            {
                _images.Evict(previousUrl);
            }

            // The local row is cleared only after the server confirms the delete; if the API call
            // throws, local state and the displayed photo stay unchanged.
            var user = await _dbContext.Users.FindAsync(UserId);
            if (user is not null)
            {
                user.PhotoUrl = null;
                user.UpdatedAt = DateTime.UtcNow;
                await _dbContext.SaveChangesAsync();
            }

            // Any pending preview is dropped too, leaving the editor with no photo of any kind.
            _pendingJpeg = null;
            _remotePhoto = null;
            _displayedRemotePhotoUrl = null;
            Photo = null;
            OnPropertyChanged(nameof(HasPendingPhoto));
            RefreshPhotoFlags();
            SidebarProfileIdentity.NotifyPhotoChanged();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Profile photo delete failed");
            SetError(Strings.EditProfile_DeleteFailed);
        }
        finally
        {
            IsDeletingPhoto = false;
        }
    }

    /// <summary>
    /// Returns the normalized URL of the uploaded photo, or null. Null without an error means
    /// nothing was pending; null with an error means the user id was invalid, the server returned
    /// no usable URL, or the upload threw.
    /// </summary>
    private async Task<string?> UploadPendingPhotoAsync()
    {
        if (_pendingJpeg is not { Length: > 0 })
        {
            return null;
        }

        // A user id of zero or less means the profile was never loaded, so no upload target
        // exists.
        if (UserId <= 0)
        {
            SetError(Strings.EditProfile_UploadFailed);
            return null;
        }

        try
        {
            // Wraps the pending bytes in a read-only stream that is disposed once the upload
            // finishes.
            await using var photoStream = new MemoryStream(_pendingJpeg, writable: false);
            var photoPart = new Refit.StreamPart(photoStream, "photo.jpg", "image/jpeg");
            var result = await _api.UploadUserPhotoAsync(UserId, photoPart);
            var url = SidebarProfileIdentity.PhotoUrl(result.Url);
            if (string.IsNullOrEmpty(url))
            {
                SetError(Strings.EditProfile_UploadFailed);
                return null;
            }

            // The new URL is evicted in case the server reuses an address whose old image is still
            // cached, and the previous URL is evicted when it differs, so neither stale bitmap is
            // served again.
            _images.Evict(url);
            if (!string.IsNullOrEmpty(_displayedRemotePhotoUrl)
                && !string.Equals(_displayedRemotePhotoUrl, url, StringComparison.Ordinal))
            {
                _images.Evict(_displayedRemotePhotoUrl);
            }

            return url;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Profile photo upload failed");
            SetError(Strings.EditProfile_UploadFailed);
            return null;
        }
    }

    private void RefreshInitials()
    {
        var name = (FirstName + " " + LastName).Trim();
        // With both names blank, the initials are built from the localized account label instead.
        Initials = SidebarProfileIdentity.Initials(string.IsNullOrEmpty(name) ? Strings.Shell_Profile_Account : name);
    }

    /// <summary>
    /// These properties are computed from fields without change notification, so every dependent
    /// binding has to be raised here by hand.
    /// </summary>
    private void RefreshPhotoFlags()
    {
        OnPropertyChanged(nameof(HasSavedProfilePhoto));
        OnPropertyChanged(nameof(PhotoAutomationHint));
        OnPropertyChanged(nameof(HasPendingPhoto));
        OnPropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Marks the snapshot ready, which switches HasChanges from its pending-photo-only check to the
    /// full field comparison.
    /// </summary>
    private void CaptureSnapshot()
    {
        _originalSnapshot = Snapshot();
        _snapshotReady = true;
        OnPropertyChanged(nameof(HasChanges));
    }

    /// <summary>
    /// Joins all twelve editable fields with a control character as separator, which gives 11
    /// separators. For example, first name "Ana" and last name "Lee" with the rest empty produce
    /// "Ana", separator, "Lee", then ten more separators. The photo is not part of this text.
    /// </summary>
    private string Snapshot() => string.Join(
        '\u001f',
        FirstName,
        LastName,
        Email,
        Phone,
        Title,
        Country,
        Timezone,
        Locale,
        CalendarUrl,
        Region,
        District,
        Territory);

    /// <summary>
    /// Catches every decode error and returns null, so a bad image clears the preview instead of
    /// breaking SetLocalPreview.
    /// </summary>
    private static BitmapImage? TryCreatePreview(byte[] jpeg)
    {
        try
        {
            return ProfilePhotoJpeg.ToPreview(jpeg, ProfilePhotoJpeg.EditProfileDecodeWidth);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Builds a new code-to-name map on each call, so callers may change the result without
    /// affecting later calls.
    /// </summary>
    public Dictionary<string, string> GetAvailableCountries()
    {
        return new Dictionary<string, string>
        {
            { "US", "United States" },
            { "CA", "Canada" },
            { "GB", "United Kingdom" },
            { "AU", "Australia" },
            { "DE", "Germany" },
            { "FR", "France" },
            { "ES", "Spain" },
            { "IT", "Italy" },
            { "JP", "Japan" },
            { "CN", "China" },
            { "IN", "India" },
            { "BR", "Brazil" },
            { "MX", "Mexico" },
            { "NL", "Netherlands" },
            { "SE", "Sweden" },
            { "CH", "Switzerland" },
            { "NO", "Norway" },
            { "DK", "Denmark" },
            { "FI", "Finland" },
            { "NZ", "New Zealand" }
        };
    }

    public List<string> GetAvailableTimezones()
    {
        return new List<string>
        {
            "America/New_York", "America/Chicago", "America/Denver",
            "America/Los_Angeles", "America/Phoenix", "America/Anchorage",
            "Pacific/Honolulu", "Europe/London", "Europe/Paris",
            "Europe/Berlin", "Europe/Rome", "Europe/Madrid",
            "Asia/Tokyo", "Asia/Shanghai", "Asia/Dubai",
            "Australia/Sydney", "Australia/Melbourne", "Pacific/Auckland"
        };
    }

    public List<string> GetAvailableLocales()
    {
        return new List<string>
        {
            "English", "Spanish", "French", "German",
            "Italian", "Portuguese", "Japanese", "Chinese",
            "Dutch", "Swedish", "Norwegian", "Danish",
            "Finnish"
        };
    }

    /// <summary>
    /// Unknown codes come back unchanged: "XX" returns "XX", while "DE" returns "Germany".
    /// </summary>
    public string GetCountryName(string code)
    {
        var countries = GetAvailableCountries();
        return countries.TryGetValue(code, out var name) ? name : code;
    }

    /// <summary>
    /// Runs on every assignment, including those made by ApplyUser and ValidateForm, so the
    /// initials track each name edit.
    /// </summary>
    partial void OnFirstNameChanged(string value)
    {
        FirstNameError = string.IsNullOrWhiteSpace(value) ? "First name is required" : null;
        RefreshInitials();
    }

    partial void OnLastNameChanged(string value)
    {
        LastNameError = string.IsNullOrWhiteSpace(value) ? "Last name is required" : null;
        RefreshInitials();
    }

    /// <summary>
    /// An empty value and a malformed value are reported separately, and the empty check comes
    /// first.
    /// </summary>
    partial void OnEmailChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            EmailError = "Email is required";
            return;
        }

        if (!IsValidEmail(value))
        {
            EmailError = "Please enter a valid email address";
            return;
        }

        EmailError = null;
    }

    /// <summary>
    /// Calendar URL is optional: a blank value clears the error, and only non-blank text has to be
    /// an absolute http or https URL.
    /// </summary>
    partial void OnCalendarUrlChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value) && !IsValidUrl(value))
        {
            CalendarUrlError = "Please enter a valid URL";
            return;
        }

        CalendarUrlError = null;
    }

    /// <summary>
    /// HasPhoto is computed from Photo, so it needs its own change notification whenever Photo
    /// changes.
    /// </summary>
    partial void OnPhotoChanged(BitmapImage? value)
    {
        OnPropertyChanged(nameof(HasPhoto));
    }
}
