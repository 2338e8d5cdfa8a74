/*
 * Wraps one PresentationEntity for a card tile. It exposes pass-through and computed display
 * properties and raises change notifications so bound UI refreshes. The video flag, thumbnail
 * stretch and date strings are cached in fields, so they must be recomputed before their names are
 * notified. Download state arrives through UpdateFromState or MarkDownloadStarted, which set
 * observable properties whose generated change hooks recompute overlay flags and percent text.
 * Entity changes come either as in-place mutation followed by RefreshEntityProperties or
 * RefreshDownloadLifecycleProperties, or through RebindEntity, which diffs the old and new entity
 * and notifies only what changed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>
/// UI-dedicated card view model. Retains the backing entity, derived display fields,
/// and download overlay state synchronized from <see cref="PresentationDownloadState"/>.
/// </summary>
public sealed partial class PresentationCardViewModel : ObservableObject
{
    /// <summary>
    /// Percent strings are cached so that DownloadProgressPercent and StagedUpdateProgressPercent
    /// are only notified when the whole-number text changes. For example, going from 42.1 to 42.8
    /// keeps "42%".
    /// </summary>
    private string _downloadProgressPercent = "0%";
    private string _stagedUpdateProgressPercent = "0%";
    private string _updatedDateText = string.Empty;
    private string _expiresDateText = string.Empty;
    /// <summary>
    /// Has no observable hook of its own, so every method that changes it calls SyncOverlayFlags
    /// afterwards. It lets the overlay stay up for a presentation that is not installed even while
    /// IsDownloading is false.
    /// </summary>
    private bool _hasDownloadSession;
    private bool _isVideo;
    /// <summary>
    /// Recomputed by RefreshTypeDerived. It is Uniform for video types and UniformToFill otherwise.
    /// </summary>
    private System.Windows.Media.Stretch _thumbnailStretch = System.Windows.Media.Stretch.UniformToFill;

    public PresentationCardViewModel(PresentationEntity entity, PresentationDownloadState? state = null)
    {
        Presentation = entity;
        // Fills the type and date caches before any state is applied. A null state leaves the
        // download, error and session flags false.
        RefreshTypeDerived();
        RefreshDateTexts();
        UpdateFromState(state);
    }

    public PresentationEntity Presentation { get; private set; }

    public int Id => Presentation.Id;

    public string Name => Presentation.Name;

    /// <summary>Plain-text snippet for the bottom info overlay.</summary>
    public string Description => Presentation.Description;

    public string ThumbnailUrl => Presentation.ThumbnailUrl;

    public bool Installed => Presentation.Installed;

    public string Status => Presentation.Status;

    public string Type => Presentation.Type;

    public bool IsBookmarked => Presentation.IsBookmarked;

    public bool IsVideo => _isVideo;

    public System.Windows.Media.Stretch ThumbnailStretch => _thumbnailStretch;

    public bool ShowInternalUseOnlyBadge => Presentation.IsInternalUseOnly;

    /// <summary>Computed from <see cref="PresentationEntity.MarkedAsNewUntil"/> vs UTC.</summary>
    public bool ShowNewBadge => Presentation.MarkedAsNewUntil.HasValue
                                && Presentation.MarkedAsNewUntil.Value > DateTime.UtcNow;

    public bool ShowFeaturedBadge => Presentation.IsFeatured;

    public bool ShowAiEnabledBadge => Presentation.CanBeUsedInHaystack;

    /// <summary>
    /// Not notified automatically when a badge input changes. Callers raise it explicitly alongside
    /// the individual badge properties.
    /// </summary>
    public bool HasAnyBadge => ShowInternalUseOnlyBadge || ShowNewBadge || ShowFeaturedBadge || ShowAiEnabledBadge;

    public string UpdatedDateText => _updatedDateText;

    public string ExpiresDateText => _expiresDateText;

    public bool HasExpiresDate => Presentation.ExpiresAt.HasValue;

    public bool HasDateInfo => true; // Always show the date info container, even if dates are null or empty

    public bool CanShare => Presentation.CanBeSharedViaEmail || Presentation.CanBeSharedViaLink;

    /// <summary>Per-presentation export permission; hides export command when unsupported.</summary>
    public bool CanExport => PresentationExport.IsAllowed(Presentation);

    /// <summary>Content pack available but not installed and not mid-fetch.</summary>
    public bool DownloadIconVisible => UrlPresentation.HasContentPack(Presentation)
                                      && !Presentation.Installed
                                      && !IsDownloading;

    /// <summary>Local badge after download completes.</summary>
    public bool IsRecentlyUpdated => Presentation.Installed && Presentation.RecentlyUpdated;

    /// <summary>Which update strip the thumbnail shows (staged download, staged pending, or recently updated).</summary>
    public PresentationThumbnailUpdateStripKind ThumbnailUpdateStrip =>
        PresentationThumbnailUpdateStrip.Current(IsStagedUpdateDownloading, IsStagedUpdatePending, IsRecentlyUpdated);

    /// <summary>True whenever any thumbnail update strip is shown.</summary>
    public bool ShowStagedUpdateBanner => ThumbnailUpdateStrip != PresentationThumbnailUpdateStripKind.None;

    /// <summary>
    /// Like ShowStagedUpdateBanner, it is derived from ThumbnailUpdateStrip, so both are raised
    /// together by NotifyStagedBanner.
    /// </summary>
    public bool ShowRecentlyUpdatedStrip => ThumbnailUpdateStrip == PresentationThumbnailUpdateStripKind.RecentlyUpdated;

    public string StagedUpdateProgressPercent => _stagedUpdateProgressPercent;

    public string DownloadProgressPercent => _downloadProgressPercent;

    /// <summary>
    /// Mutates the shared entity in place. Only the banner properties are notified, and
    /// IsRecentlyUpdated itself is not.
    /// </summary>
    public void ApplyRecentlyUpdated(bool value)
    {
        Presentation.RecentlyUpdated = value;
        NotifyStagedBanner();
    }

    /// <summary>Direct vs background staging indicator.</summary>
    public void UpdateStagedUpdate(bool pending, bool updating, double progressFraction)
    {
        IsStagedUpdatePending = pending;
        IsStagedUpdateDownloading = updating;
        // Scales a 0–1 fraction to a percent. For example, 0.256 becomes 25.6, and the change hook
        // turns that into "25%".
        StagedUpdateProgress = progressFraction * 100;
    }

    public void UpdateFromState(PresentationDownloadState? state)
    {
        // A session exists only when a state is given, it has no error category, and its status is
        // not Failed. A null state clears the session.
        _hasDownloadSession = state is { ErrorCategory: null, Status: not DownloadStatus.Failed };

        var stateIsDownloading = state?.IsDownloading ?? false;
        // The fraction is scaled to a percent, and a missing state counts as 0.
        var progress = (state?.Progress ?? 0) * 100;
        var stateHasError = state?.ErrorCategory.HasValue ?? false;

        if (IsDownloading != stateIsDownloading) IsDownloading = stateIsDownloading;
        // Changes of 0.05 percentage points or less are ignored to avoid notification churn. For
        // example, 40.00 to 40.03 is skipped, while 40.00 to 40.10 is applied.
        if (System.Math.Abs(DownloadProgress - progress) > 0.05) DownloadProgress = progress;
        if (HasError != stateHasError) HasError = stateHasError;
        // Runs even when no property changed, because _hasDownloadSession may have changed and it
        // has no hook of its own.
        SyncOverlayFlags();
    }

    /// <summary>Kiosk Open: force indeterminate overlay before the next scheduler tick.</summary>
    public void MarkDownloadStarted()
    {
        // Set before the observable properties so that their hooks, which call SyncOverlayFlags,
        // already see the session. With IsDownloading true, the overlay and cancel button show at
        // 0%.
        _hasDownloadSession = true;
        HasError = false;
        DownloadProgress = 0;
        IsDownloading = true;
        // Also re-announces install, badge, export and banner properties and syncs the overlay
        // once more.
        RefreshDownloadLifecycleProperties();
    }

    /// <summary>Swaps the backing entity (e.g. force-stream payload merge), announces it, and notifies only changed display properties to avoid Thumbnail <c>%TEMP%</c> WPF churn.</summary>
    public void RebindEntity(PresentationEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The previous entity is kept only so that RaiseEntityDeltas can compare it field by
        // field.
        var old = Presentation;
        Presentation = entity;
        OnPropertyChanged(nameof(Presentation));
        RaiseEntityDeltas(old, entity);
    }

    /// <summary>After install completes — ensure download affordance and overlay dismiss from state.</summary>
    public void RefreshDownloadLifecycleProperties()
    {
        OnPropertyChanged(nameof(Installed));
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(HasAnyBadge));
        OnPropertyChanged(nameof(DownloadIconVisible));
        OnPropertyChanged(nameof(CanExport));
        NotifyStagedBanner();
        SyncOverlayFlags();
    }

    /// <summary>Local bookmark mutation updates tile UI immediately.</summary>
    public void RefreshBookmarkProperties()
    {
        OnPropertyChanged(nameof(IsBookmarked));
    }

    /// <summary>Called after DB reload completes for this card.</summary>
    public void RefreshEntityProperties()
    {
        RefreshTypeDerived();
        RefreshDateTexts();
        OnPropertyChanged(nameof(Installed));
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(IsBookmarked));
        OnPropertyChanged(nameof(ShowInternalUseOnlyBadge));
        OnPropertyChanged(nameof(ShowNewBadge));
        OnPropertyChanged(nameof(ShowFeaturedBadge));
        OnPropertyChanged(nameof(ShowAiEnabledBadge));
        OnPropertyChanged(nameof(HasAnyBadge));
        OnPropertyChanged(nameof(UpdatedDateText));
        OnPropertyChanged(nameof(ExpiresDateText));
        OnPropertyChanged(nameof(HasExpiresDate));
        OnPropertyChanged(nameof(CanShare));
        OnPropertyChanged(nameof(CanExport));
        OnPropertyChanged(nameof(DownloadIconVisible));
        OnPropertyChanged(nameof(ThumbnailUrl));
        OnPropertyChanged(nameof(Type));
        OnPropertyChanged(nameof(IsVideo));
        OnPropertyChanged(nameof(ThumbnailStretch));
        OnPropertyChanged(nameof(Description));
        NotifyStagedBanner();
        SyncOverlayFlags();
    }

    /// <summary>
    /// Compares old and new entity field by field and raises notifications only for display
    /// properties whose value or derived result differs. Caches are refreshed before their names
    /// are raised.
    /// </summary>
    private void RaiseEntityDeltas(PresentationEntity old, PresentationEntity entity)
    {
        // Must notify Name before Installed (e.g. Customize Background strips “ - [Override]”).
        if (!string.Equals(old.Name, entity.Name, StringComparison.Ordinal))
            OnPropertyChanged(nameof(Name));

        if (!string.Equals(old.Description, entity.Description, StringComparison.Ordinal))
            OnPropertyChanged(nameof(Description));

        if (!string.Equals(old.ThumbnailUrl, entity.ThumbnailUrl, StringComparison.Ordinal))
            OnPropertyChanged(nameof(ThumbnailUrl));

        if (old.Installed != entity.Installed)
            OnPropertyChanged(nameof(Installed));

        if (!string.Equals(old.Status, entity.Status, StringComparison.Ordinal))
            OnPropertyChanged(nameof(Status));

        if (!string.Equals(old.Type, entity.Type, StringComparison.Ordinal))
        {
            // Caches must be rebuilt before IsVideo and ThumbnailStretch are notified, or the
            // getters would return the old type's values.
            RefreshTypeDerived();
            OnPropertyChanged(nameof(Type));
            OnPropertyChanged(nameof(IsVideo));
            OnPropertyChanged(nameof(ThumbnailStretch));
            OnPropertyChanged(nameof(DownloadIconVisible));
        }

        if (old.IsBookmarked != entity.IsBookmarked)
            OnPropertyChanged(nameof(IsBookmarked));

        if (old.IsInternalUseOnly != entity.IsInternalUseOnly)
            OnPropertyChanged(nameof(ShowInternalUseOnlyBadge));

        // Both sides are evaluated against the same current time. An unchanged MarkedAsNewUntil
        // therefore never raises ShowNewBadge here, even if the badge has since lapsed.
        var oldNew = old.MarkedAsNewUntil.HasValue && old.MarkedAsNewUntil.Value > DateTime.UtcNow;
        var newNew = entity.MarkedAsNewUntil.HasValue && entity.MarkedAsNewUntil.Value > DateTime.UtcNow;

        if (oldNew != newNew)
            OnPropertyChanged(nameof(ShowNewBadge));

        if (old.IsFeatured != entity.IsFeatured)
            OnPropertyChanged(nameof(ShowFeaturedBadge));

        if (old.CanBeUsedInHaystack != entity.CanBeUsedInHaystack)
            OnPropertyChanged(nameof(ShowAiEnabledBadge));

        var oldAny = old.IsInternalUseOnly || oldNew || old.IsFeatured || old.CanBeUsedInHaystack;
        var newAny = entity.IsInternalUseOnly || newNew || entity.IsFeatured || entity.CanBeUsedInHaystack;

        if (oldAny != newAny)
            OnPropertyChanged(nameof(HasAnyBadge));

        var oldRecent = old.Installed && old.RecentlyUpdated;
        var newRecent = entity.Installed && entity.RecentlyUpdated;

        // The strip depends on Installed as well as RecentlyUpdated, so a change in Installed
        // alone also refreshes the banner.
        if (oldRecent != newRecent || old.Installed != entity.Installed)
            NotifyStagedBanner();

        if (old.ContentUpdatedAt != entity.ContentUpdatedAt || old.ExpiresAt != entity.ExpiresAt)
        {
            // Both date strings are rebuilt together, but each is notified only if its own source
            // date changed.
            RefreshDateTexts();
            if (old.ContentUpdatedAt != entity.ContentUpdatedAt)
                OnPropertyChanged(nameof(UpdatedDateText));

            if (old.ExpiresAt != entity.ExpiresAt)
            {
                OnPropertyChanged(nameof(ExpiresDateText));
                OnPropertyChanged(nameof(HasExpiresDate));
            }
        }

        var oldShare = old.CanBeSharedViaEmail || old.CanBeSharedViaLink;
        var newShare = entity.CanBeSharedViaEmail || entity.CanBeSharedViaLink;

        if (oldShare != newShare)
            OnPropertyChanged(nameof(CanShare));

        var oldExport = PresentationExport.IsAllowed(old);
        var newExport = PresentationExport.IsAllowed(entity);

        if (oldExport != newExport)
            OnPropertyChanged(nameof(CanExport));

        // Install state feeds both the download icon and the overlay rule, so both are refreshed.
        if (old.Installed != entity.Installed)
        {
            OnPropertyChanged(nameof(DownloadIconVisible));
            SyncOverlayFlags();
        }
    }

    private void RefreshTypeDerived()
    {
        // The type string is parsed first, then classified as video or not. Stretch follows from
        // that result.
        _isVideo = PresentationTypeHelper.IsVideoType(PresentationTypeHelper.Parse(Presentation.Type));
        _thumbnailStretch = _isVideo ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.UniformToFill;
    }

    private void RefreshDateTexts()
    {
        // The format uses an abbreviated month, an unpadded day and a four-digit year under the
        // current culture. The expiry text is empty when there is no expiry date.
        _updatedDateText = $"Updated: {Presentation.ContentUpdatedAt:MMM d, yyyy}";
        _expiresDateText = Presentation.ExpiresAt.HasValue
            ? $"Expires: {Presentation.ExpiresAt:MMM d, yyyy}"
            : string.Empty;
    }

    /// <summary>
    /// Raises only the two banner flags. ThumbnailUpdateStrip itself is not notified.
    /// </summary>
    private void NotifyStagedBanner()
    {
        OnPropertyChanged(nameof(ShowStagedUpdateBanner));
        OnPropertyChanged(nameof(ShowRecentlyUpdatedStrip));
    }

    /// <summary>
    /// The overlay shows while downloading, or while not installed with an active session and no
    /// error, such as after MarkDownloadStarted and before the next state arrives. Cancel is
    /// offered only while actively downloading.
    /// </summary>
    private void SyncOverlayFlags()
    {
        ShowDownloadOverlay = IsDownloading
                              || (!Presentation.Installed && _hasDownloadSession && !HasError);
        ShowCancelOnDownloadOverlay = IsDownloading;
    }

    /// <summary>
    /// Generated observable properties. The matching partial On…Changed methods below run only when
    /// the value actually changes.
    /// </summary>
    [ObservableProperty]
    private bool _showDownloadOverlay;

    [ObservableProperty]
    private bool _showCancelOnDownloadOverlay;

    [ObservableProperty]
    private double _downloadProgress;

    /// <summary>
    /// Truncates rather than rounds, so 99.9 shows "99%". An unchanged text raises nothing.
    /// </summary>
    partial void OnDownloadProgressChanged(double value)
    {
        var pct = $"{(int)value}%";
        if (_downloadProgressPercent == pct)
            return;

        _downloadProgressPercent = pct;
        OnPropertyChanged(nameof(DownloadProgressPercent));
    }

    [ObservableProperty]
    private bool _isDownloading;

    /// <summary>
    /// The download icon hides while downloading, so it is re-evaluated along with the overlay.
    /// </summary>
    partial void OnIsDownloadingChanged(bool value)
    {
        OnPropertyChanged(nameof(DownloadIconVisible));
        SyncOverlayFlags();
    }

    [ObservableProperty]
    private bool _hasError;

    /// <summary>
    /// An error hides the session-based overlay for an uninstalled presentation, but not one shown
    /// because IsDownloading is true.
    /// </summary>
    partial void OnHasErrorChanged(bool value)
    {
        SyncOverlayFlags();
    }

    [ObservableProperty]
    private bool _isStagedUpdatePending;

    /// <summary>
    /// Pending affects which strip is chosen, so both banner flags are re-raised.
    /// </summary>
    partial void OnIsStagedUpdatePendingChanged(bool value)
    {
        NotifyStagedBanner();
    }

    [ObservableProperty]
    private bool _isStagedUpdateDownloading;

    /// <summary>
    /// The downloading flag also selects the strip kind, so the banner flags must be refreshed.
    /// </summary>
    partial void OnIsStagedUpdateDownloadingChanged(bool value)
    {
        NotifyStagedBanner();
    }

    [ObservableProperty]
    private double _stagedUpdateProgress;

    /// <summary>
    /// Same truncation and de-duplication as the main download percent. For example, 25.6 becomes
    /// "25%".
    /// </summary>
    partial void OnStagedUpdateProgressChanged(double value)
    {
        var pct = $"{(int)value}%";
        if (_stagedUpdateProgressPercent == pct)
            return;

        _stagedUpdateProgressPercent = pct;
        OnPropertyChanged(nameof(StagedUpdateProgressPercent));
    }
}
