/*
 * Drives the fragment picker. It loads the email fragments of the session's selected template into
 * rows, loads each row's thumbnail in the background, and keeps a pending selection that reaches
 * the session only through CommitSelection. Initialize must be called first: it binds the session
 * and copies its fragments, and LoadAsync then marks rows from that copy. Each toggle and each
 * load re-runs the template's validation, which sets the banner text and whether insert is
 * allowed. In single-select templates, picking a fragment replaces the pending selection rather
 * than adding to it.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public partial class SendEmailComposeFragmentsPickerViewModel : BaseViewModel
{
    private readonly ShareTemplateDataService _templates;
    private readonly EmailFragmentThumbnailLoader _thumbnails;
    private readonly ILogger<SendEmailComposeFragmentsPickerViewModel> _logger;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _loadError;
    [ObservableProperty] private bool _hasLoadError;
    [ObservableProperty] private bool _showEmpty;
    [ObservableProperty] private bool _showList;
    [ObservableProperty] private string? _validationBanner;
    [ObservableProperty] private bool _hasValidationBanner;
    [ObservableProperty] private bool _canInsert;

    /// <summary>
    /// Placeholder until Initialize supplies the real session; Template and IsSingleSelect read
    /// through it.
    /// </summary>
    private SendEmailComposeSession _session = new(null!);

    [ObservableProperty] private string _emptyTitle = "No Fragments";

    [ObservableProperty]
    private string _emptyDescription = "No email fragments are available for this template.";

    public ShareTemplateResponse? Template => _session.SelectedTemplate;

    public bool IsSingleSelect =>
        Template is { } t && SendEmailFragmentValidation.IsSingleSelectMode(t);

    public ObservableCollection<FragmentPickerRow> Fragments { get; } = new();

    /// <summary>
    /// Working copy edited by ToggleFragment; the session is left unchanged until CommitSelection.
    /// </summary>
    public List<SendEmailComposeEmailFragmentSelection> PendingSelection { get; private set; } = new();

    public SendEmailComposeFragmentsPickerViewModel(
        ShareTemplateDataService templates,
        EmailFragmentThumbnailLoader thumbnails,
        ILogger<SendEmailComposeFragmentsPickerViewModel> logger)
    {
        _templates = templates;
        _thumbnails = thumbnails;
        _logger = logger;
        Title = "Insert Fragments";
    }

    public void Initialize(SendEmailComposeSession session)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        PendingSelection = session.SelectedEmailFragments.ToList();
        RefreshValidation();
    }

    public async Task LoadAsync(CancellationToken ct = default)
    {
        IsLoading = true;
        LoadError = null;
        HasLoadError = false;
        try
        {
            var templateId = Template?.Id;
            // With no template the list is cleared and the finally block still runs, so the picker
            // falls into its empty state with validation refreshed.
            if (templateId is null)
            {
                Fragments.Clear();
                return;
            }

            var list = await _templates.RefreshFragmentsForTemplateAsync(templateId.Value, ct);
            Fragments.Clear();
            foreach (var fragment in list)
                Fragments.Add(new FragmentPickerRow(fragment, IsSelected(fragment.Id)));

            // An empty result while offline is reported as a load error instead of the empty
            // state, because ShowEmpty requires that no load error is set.
            if (Fragments.Count == 0 && !_templates.IsOnline)
            {
                LoadError = "Fragments aren’t available offline yet. Connect once to download them.";
                HasLoadError = true;
                return;
            }

            // Load thumbnails in the background so the picker stays usable.
            foreach (var row in Fragments.ToList())
                _ = LoadThumbAsync(row, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to load email fragments for picker");
            LoadError = UserFacingNetworkMessage.ForFailure(ex, "Couldn’t load fragments.");
            HasLoadError = true;
        }
        finally
        {
            IsLoading = false;
            // ShowEmpty needs no error and no rows, while ShowList needs only at least one row.
            ShowEmpty = !IsLoading && !HasLoadError && Fragments.Count == 0;
            ShowList = !IsLoading && Fragments.Count > 0;
            RefreshValidation();
        }
    }

    private async Task LoadThumbAsync(FragmentPickerRow row, CancellationToken ct)
    {
        try
        {
            // The Loading status is set on the calling thread before the await. If the loader
            // returns null, the row stays in Loading. Cancellation leaves the row as it is, and
            // any other failure marks it Unavailable.
            row.ApplyThumb(new EmailFragmentThumbnailResult(
                EmailFragmentThumbnailStatus.Loading,
                null));
            var result = await _thumbnails.LoadAsync(row.Fragment, ct);
            if (result is { } r)
                ApplyOnUi(() => row.ApplyThumb(r));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Thumb load failed for fragment {Id}", row.Fragment.Id);
            ApplyOnUi(() => row.ApplyThumb(new EmailFragmentThumbnailResult(
                EmailFragmentThumbnailStatus.Unavailable,
                null)));
        }
    }

    private static void ApplyOnUi(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Runs the action inline when there is no WPF application or the caller is already on its
        // UI thread; otherwise it blocks on a synchronous Invoke.
        if (dispatcher is null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }

    public bool IsSelected(int fragmentId) =>
        PendingSelection.Any(s => s.Id == fragmentId);

    [RelayCommand]
    private void ToggleFragment(FragmentPickerRow row)
    {
        if (row is null) return;
        var fragment = row.Fragment;
        // Example: with fragments 4 and 7 pending, toggling 7 removes it in place. Toggling 9 in
        // multi-select mode yields a new list of 4, 7, 9, and in single-select mode it yields a
        // list holding only 9.
        var index = PendingSelection.FindIndex(s => s.Id == fragment.Id);
        if (index >= 0)
        {
            PendingSelection.RemoveAt(index);
        }
        else
        {
            var selection = SendEmailComposeEmailFragmentSelection.From(fragment);
            if (IsSingleSelect)
            {
                PendingSelection = new List<SendEmailComposeEmailFragmentSelection> { selection };
            }
            else
            {
                PendingSelection = new List<SendEmailComposeEmailFragmentSelection>(PendingSelection)
                {
                    selection
                };
            }
        }

        // Every row is resynced, not just the toggled one, because a single-select pick can
        // deselect a different row.
        foreach (var r in Fragments)
            r.IsSelected = IsSelected(r.Fragment.Id);

        RefreshValidation();
    }

    public void CommitSelection()
    {
        _session.SetSelectedEmailFragments(PendingSelection);
    }

    private void RefreshValidation()
    {
        // The banner and CanInsert both derive from the pending count and the template, so this
        // must run after every change to PendingSelection.
        ValidationBanner = SendEmailFragmentValidation.ValidationMessage(
            PendingSelection.Count,
            Template);
        HasValidationBanner = !string.IsNullOrEmpty(ValidationBanner);
        CanInsert = SendEmailFragmentValidation.IsSelectionComplete(
            PendingSelection.Count,
            Template);
    }
}

public partial class FragmentPickerRow : ObservableObject
{
    public EmailFragmentResponse Fragment { get; }

    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private BitmapImage? _thumbnail;

    [ObservableProperty]
    private EmailFragmentThumbnailStatus _thumbStatus = EmailFragmentThumbnailStatus.Unavailable;

    public FragmentPickerRow(EmailFragmentResponse fragment, bool isSelected)
    {
        Fragment = fragment;
        _isSelected = isSelected;
    }

    public string DisplayLabel => Fragment.DisplayLabel;
    public string Slug => Fragment.Slug;

    public bool ShowThumbImage =>
        ThumbStatus == EmailFragmentThumbnailStatus.Ready && Thumbnail is not null;

    public bool ShowThumbLoading => ThumbStatus == EmailFragmentThumbnailStatus.Loading;
    public bool ShowThumbOffline => ThumbStatus == EmailFragmentThumbnailStatus.OfflineUnavailable;

    /// <summary>
    /// Example: status Ready with a null image shows the placeholder instead of an empty image, and
    /// the default Unavailable status shows it before any load starts.
    /// </summary>
    public bool ShowThumbPlaceholder =>
        ThumbStatus == EmailFragmentThumbnailStatus.Unavailable ||
        (ThumbStatus == EmailFragmentThumbnailStatus.Ready && Thumbnail is null);

    /// <summary>
    /// The four Show properties are computed from Thumbnail and ThumbStatus, so their change
    /// notifications are raised here by hand after both are set.
    /// </summary>
    public void ApplyThumb(EmailFragmentThumbnailResult result)
    {
        Thumbnail = result.Image;
        ThumbStatus = result.Status;
        OnPropertyChanged(nameof(ShowThumbImage));
        OnPropertyChanged(nameof(ShowThumbLoading));
        OnPropertyChanged(nameof(ShowThumbOffline));
        OnPropertyChanged(nameof(ShowThumbPlaceholder));
    }
}
