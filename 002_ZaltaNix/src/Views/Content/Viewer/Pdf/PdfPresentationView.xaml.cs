/*
 * Shows a PDF presentation in a GdPicture viewer and keeps it in step with the presentation view
 * model. The view model's zero-based CurrentPage drives the viewer's one-based page, and viewer
 * page changes flow back under a suppression flag so neither side re-triggers the other. Opening
 * starts on Loaded, parses the file off the UI thread, and uses a generation counter so an unload
 * or a newer open discards a stale result. Page turns, bookmark, outline, annotation and search
 * actions are reported to session tracking, with bursts of page turns debounced into one event.
 * Annotate and bookmark controls appear only after team capabilities and the presentation allow
 * them, and unsaved annotations are offered for saving on unload.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GdPicture14;
using Microsoft.Extensions.Logging;
using ZaltaNix.ViewModels;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Wpf.Ui.Controls;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Button = Wpf.Ui.Controls.Button;
using Key = System.Windows.Input.Key;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using TextBox = Wpf.Ui.Controls.TextBox;
using TreeViewItem = Wpf.Ui.Controls.TreeViewItem;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ZaltaNix.Views.Content.Viewer.Pdf;

public sealed partial class PdfPresentationView
{
    private readonly PresentationViewerViewModel _viewModel;
    private readonly ISessionTrackingService _sessionTracking;
    private readonly ILogger<PdfPresentationView> _logger;
    private bool _annotationModeEnabled;
    /// <summary>
    /// Set by the viewer's user-added-annotation event and cleared by a successful save or a new
    /// open; OnUnloaded checks it to decide whether to prompt.
    /// </summary>
    private bool _annotationsDirty;
    /// <summary>
    /// The outline is built lazily, once per opened document; these two hold whether that has
    /// happened and which file it should be read from.
    /// </summary>
    private bool _outlineLoaded;
    private string? _outlinePath;
    /// <summary>
    /// Last zero-based page reported by the viewer. PdfViewer_PageChanged uses it to drop repeat
    /// events, and a pending page log uses it as the destination page.
    /// </summary>
    private int _lastKnownPage0;
    /// <summary>
    /// -1 means no page-change log is pending; otherwise it is the zero-based page the current
    /// burst of turns started from.
    /// </summary>
    private int _pendingLogFromPage0 = -1;
    private DispatcherTimer? _pageLogTimer;
    /// <summary>
    /// True while this view writes the view model's CurrentPage itself, so
    /// ViewModel_PropertyChanged does not push the same page back into the viewer.
    /// </summary>
    private bool _suppressPagePropertySync;
    private readonly PdfViewerPageGesture _swipe = new PdfViewerPageGesture();
    /// <summary>
    /// Zero-based index of the match passed to SearchText; the label shows it plus one.
    /// </summary>
    private int _searchOccurrence;
    /// <summary>
    /// Whether the current term has matched at least once since the last reset; wrapping back to
    /// the first hit is allowed only when this is true.
    /// </summary>
    private bool _searchHasHits;
    /// <summary>
    /// For example, turns from page 1 to 2 to 3 to 4, each within 400 ms of the previous one,
    /// produce a single change_page event from page 1 to page 4.
    /// </summary>
    private static readonly TimeSpan PageChangeLogDebounce = TimeSpan.FromMilliseconds(400);
    private string _searchTerm = string.Empty;

    /// <summary>Raised when the PDF cannot be loaded (reported by host shell).</summary>
    public event EventHandler<string>? Failed;

    public PdfPresentationView(PresentationViewerViewModel viewModel, ISessionTrackingService sessionTracking)
    {
        _viewModel = viewModel;
        _sessionTracking = sessionTracking;
        _logger = App.GetService<ILogger<PdfPresentationView>>();
        InitializeComponent();
        DataContext = viewModel;

        // Handlers are attached here and again on Loaded, after a matching removal. OnUnloaded
        // detaches them, so a view that is unloaded and loaded again ends up with exactly one
        // subscription of each.
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        PdfViewer.AnnotationAddedByUser += PdfViewer_AnnotationAddedByUser;
        Loaded += (_, _) =>
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            PdfViewer.AnnotationAddedByUser -= PdfViewer_AnnotationAddedByUser;
            PdfViewer.AnnotationAddedByUser += PdfViewer_AnnotationAddedByUser;
            // The open runs again on every Loaded. The task is discarded, and failures surface
            // through the Failed event.
            _ = OpenDocumentAsync();
        };
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Teardown order matters here. Handlers are detached and the debounce timer is stopped first.
    /// Then the last page turn is logged and the user may save annotations while the viewer still
    /// holds the document. The open generation is bumped last, before the document is closed and
    /// released.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        PdfViewer.AnnotationAddedByUser -= PdfViewer_AnnotationAddedByUser;
        if (_pageLogTimer is not null)
        {
            _pageLogTimer.Stop();
            _pageLogTimer.Tick -= PageLogTimer_Tick;
            _pageLogTimer = null;
        }

        // The timer is already stopped, and the flush clears the pending state, so the final burst
        // is logged once.
        FlushPendingPageLog();

        // The save writes the viewer's current document, so this prompt has to come before
        // CloseDocument below.
        if (_annotationsDirty && !string.IsNullOrEmpty(_viewModel.LocalFilePath))
        {
            var result = MessageBox.Show(
                "You have unsaved annotations. Save them into the local package before closing?",
                "Unsaved annotations",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                var (ok, error) = TrySaveAnnotationsCore();
                if (!ok)
                    MessageBox.Show(error ?? "Could not save annotations.", "Annotate", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Any OpenDocumentAsync still in flight sees a mismatched generation at its next check and
        // disposes its parsed PDF instead of displaying it.
        ++_openGeneration;
        try
        {
            // Exceptions from closing are swallowed so the in-memory document is still disposed
            // and the outline reset.
            PdfViewer.CloseDocument();
        }
        catch
        {
        }

        // Disposed only after the viewer has closed, since the viewer was displaying from this
        // object.
        _openPdf?.Dispose();
        _openPdf = null;
        ClearOutlineCache();
    }

    /// <summary>
    /// Maps the view model's zero-based page to the viewer's one-based page. For example,
    /// CurrentPage 4 gives target 5. From viewer page 4 it uses DisplayNextPage, from page 6 it
    /// uses DisplayPreviousPage, and from any other page it calls DisplayPage(5).
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(PresentationViewerViewModel.CurrentPage))
            return;
        if (_suppressPagePropertySync)
            return;

        var target = _viewModel.CurrentPage + 1;
        // Targets outside 1..PageCount, and the page already shown, are skipped and only logged at
        // debug level.
        if (target < 1 || target > PdfViewer.PageCount || PdfViewer.CurrentPage == target)
        {
            _logger.LogDebug("PdfPageTurn skipped target={Target} viewerPage={ViewerPage} pageCount={PageCount} vmPage={VmPage}", target, PdfViewer.CurrentPage, PdfViewer.PageCount, _viewModel.CurrentPage);
            return;
        }

        // The timestamp only feeds the debug log of how long the turn took.
        var started = Stopwatch.GetTimestamp();
        var status = target == PdfViewer.CurrentPage + 1
            ? PdfViewer.DisplayNextPage()
            : target == PdfViewer.CurrentPage - 1
                ? PdfViewer.DisplayPreviousPage()
                : PdfViewer.DisplayPage(target);
        _logger.LogDebug("PdfPageTurn page={Page} status={Status} ms={ElapsedMs:0} zoom={Zoom:0.##} mode={Mode} pixels={Width}x{Height} scale={Scale}", target, status, Stopwatch.GetElapsedTime(started).TotalMilliseconds, PdfViewer.Zoom, PdfViewer.ZoomMode, PdfViewer.PagePixelWidth, PdfViewer.PagePixelHeight, PdfViewer.BitmapScalingMode);
    }

    // ── Load ─────────────────────────────────────────────────────────────────

    private int _openGeneration;
    /// <summary>
    /// In-memory document the viewer displays. This view owns it and disposes it on unload, on a
    /// stale generation, or when falling back to opening from the file.
    /// </summary>
    private GdPicturePDF? _openPdf;

    private async Task OpenDocumentAsync()
    {
        // The captured generation is compared after every await; an unload or a later open
        // increments the counter and makes this run abandon its work.
        var generation = ++_openGeneration;
        var path = _viewModel.LocalFilePath;
        var presentation = _viewModel.CurrentPresentation;
        // A missing path or file is reported through Failed before any viewer work starts.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            Failed?.Invoke(this, "The PDF file could not be found on this device.");
            return;
        }

        // Viewer settings are applied before the first display and again after it.
        ApplyStandalonePageView();
        var parseStarted = Stopwatch.GetTimestamp();
        // Parsing runs on the thread pool. ConfigureAwait(true) resumes on the dispatcher because
        // every viewer call after this needs the UI thread.
        var loaded = await Task.Run(() => PdfOpenLoader.LoadInMemory(path)).ConfigureAwait(true);
        if (generation != _openGeneration)
        {
            // A stale run disposes what it parsed, because nothing else will take ownership of it.
            loaded.Pdf?.Dispose();
            return;
        }

        _logger.LogDebug("PdfOpen parse status={Status} ms={ElapsedMs:0}", loaded.Status, Stopwatch.GetElapsedTime(parseStarted).TotalMilliseconds);
        // Display waits until the view model's OfficePromptGate task completes.
        await _viewModel.OfficePromptGate;
        // Yielding at Background priority lets queued dispatcher work of higher priority run
        // before the display call.
        await Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
        if (generation != _openGeneration)
        {
            loaded.Pdf?.Dispose();
            return;
        }

        var displayStarted = Stopwatch.GetTimestamp();
        GdPictureStatus status;
        // The in-memory display is tried first. An exception, or an OK status with no pages,
        // disposes the parsed PDF and forces GenericError so the file fallback below runs.
        if (loaded.Pdf is not null)
        {
            try
            {
                status = PdfViewer.DisplayFromGdPicturePDF(loaded.Pdf);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "PdfOpen in-memory display failed; falling back to DisplayFromFile");
                status = GdPictureStatus.GenericError;
            }

            if (status == GdPictureStatus.OK && PdfViewer.PageCount >= 1)
            {
                // Viewer owns the document while displayed; release on close/reopen.
                _openPdf = loaded.Pdf;
            }
            else
            {
                loaded.Pdf.Dispose();
                if (status == GdPictureStatus.OK)
                    status = GdPictureStatus.GenericError;
            }
        }
        else
        {
            status = GdPictureStatus.GenericError;
        }

        // The display call can take time, so the generation is checked again; a stale run releases
        // the document it just handed to the viewer.
        if (generation != _openGeneration)
        {
            _openPdf?.Dispose();
            _openPdf = null;
            return;
        }

        // Fallback: the viewer opens the file by path, and no in-memory document is kept.
        if (status != GdPictureStatus.OK || PdfViewer.PageCount < 1)
        {
            _openPdf?.Dispose();
            _openPdf = null;
            status = PdfViewer.DisplayFromFile(path, "");
        }

        _logger.LogDebug("PdfOpen display status={Status} pages={Pages} ms={ElapsedMs:0}", status, PdfViewer.PageCount, Stopwatch.GetElapsedTime(displayStarted).TotalMilliseconds);
        if (status != GdPictureStatus.OK)
        {
            // The opening label is hidden on both the failure path and the success path.
            OpeningLabel.Visibility = Visibility.Collapsed;
            Failed?.Invoke(this, $"Could not open PDF ({status}).");
            return;
        }

        OpeningLabel.Visibility = Visibility.Collapsed;
        // The page count comes from the viewer. CurrentPage is reset to 0 under suppression, so
        // the change does not call DisplayPage again.
        _viewModel.TotalPages = PdfViewer.PageCount;
        _suppressPagePropertySync = true;
        try
        {
            _viewModel.CurrentPage = 0;
        }
        finally
        {
            _suppressPagePropertySync = false;
        }
        // Page tracking is reset so the first PageChanged compares against page 0 and no log from
        // a previous document is pending.
        _lastKnownPage0 = 0;
        _pendingLogFromPage0 = -1;
        _annotationsDirty = false;
        _outlineLoaded = false;
        _outlinePath = path;
        ClearOutlineUi();

        ApplyStandalonePageView();

        // Annotate and bookmark controls start hidden and annotate mode off; the capability check
        // decides later whether to show them.
        if (presentation is not null)
        {
            if (presentation.IsPdfForm)
                PdfViewer.PdfEnableLinks = true;

            _annotationModeEnabled = false;
            PdfViewer.SetAnnotationEditorMode(false);
            ApplyAnnotateToggleChrome();
            AnnotateToggle.Visibility = Visibility.Collapsed;
            PdfBookmarksButton.Visibility = Visibility.Collapsed;
            // The search button and the viewer's fuzzy search follow the same presentation flag.
            PdfViewer.EnableEnableFuzzySearch = presentation.ShowSearchButton;
            PdfSearchButton.Visibility = presentation.ShowSearchButton
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Not awaited, so the first page is logged without waiting for the capability service.
            _ = ApplyTeamCapabilityGatesAsync(presentation);
        }

        // The open is logged as a page change to page 1, with 0 as the old page.
        LogChangePage(displayPage1: 1, oldDisplayPage1: 0);
    }

    /// <summary>
    /// Loads team capabilities, falling back to TeamCapabilities.Defaults if the service throws.
    /// Annotate needs both the team flag and the presentation's CanBeAnnotated, while bookmarks
    /// need only the team flag.
    /// </summary>
    private async Task ApplyTeamCapabilityGatesAsync(PresentationEntity presentation)
    {
        TeamCapabilities caps;
        try
        {
            caps = await App.GetService<ITeamCapabilitiesService>().GetAsync();
        }
        catch
        {
            caps = TeamCapabilities.Defaults;
        }

        var canAnnotate = caps.PresentationAnnotationsEnabled && presentation.CanBeAnnotated;
        var canBookmark = caps.BookmarksEnabled;

        // UI changes go through the dispatcher so they run on the UI thread whatever context the
        // service call resumed on.
        await Dispatcher.InvokeAsync(() =>
        {
            AnnotateToggle.Visibility = canAnnotate ? Visibility.Visible : Visibility.Collapsed;
            if (!canAnnotate)
            {
                // When annotation is not allowed, annotate mode is forced off; errors from the
                // viewer call are ignored.
                _annotationModeEnabled = false;
                ApplyAnnotateToggleChrome();
                try
                {
                    PdfViewer.SetAnnotationEditorMode(false);
                }
                catch
                {
                }
            }

            PdfBookmarksButton.Visibility = canBookmark ? Visibility.Visible : Visibility.Collapsed;
            if (!canBookmark)
                BookmarkPanel.Visibility = Visibility.Collapsed;
        });

        // Bookmarks are loaded only when the feature is allowed.
        if (canBookmark)
            await LoadBookmarksAsync(presentation.Id);
    }

    // ── Bookmarks ────────────────────────────────────────────────────────────

    private async Task LoadBookmarksAsync(int presentationId)
    {
        // Failures are swallowed, leaving the list as it was.
        try
        {
            var svc = App.GetService<UserPdfBookmarkService>();
            var list = await svc.LoadBookmarksAsync(presentationId);
            await Dispatcher.InvokeAsync(() =>
            {
                BookmarkList.ItemsSource = list;
                UpdateBookmarkListChrome();
                // Keyboard focus moves to the list only when the panel is open and has entries.
                if (BookmarkPanel.Visibility == Visibility.Visible && list.Count > 0)
                    BookmarkList.Focus();
            });
        }
        catch
        {
        }
    }

    private void ToggleBookmarks_Click(object sender, RoutedEventArgs e)
    {
        var show = BookmarkPanel.Visibility != Visibility.Visible;
        BookmarkPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        if (show)
        {
            // The bookmark and outline panels exclude each other: opening one collapses the other.
            OutlinePanel.Visibility = Visibility.Collapsed;
            // The suggested name uses the viewer's one-based page, floored at 1.
            BookmarkNameBox.Text = $"Page {Math.Max(1, PdfViewer.CurrentPage)}";
            UpdateBookmarkListChrome();
            // With no bookmarks, focus goes to the name box with its text selected so typing
            // replaces the suggestion.
            if (BookmarkList.Items.Count == 0)
            {
                BookmarkNameBox.Focus();
                BookmarkNameBox.SelectAll();
            }
            else
            {
                BookmarkList.Focus();
            }
        }
    }

    /// <summary>
    /// Shows the empty message when there are no bookmarks; otherwise it shows the list and its
    /// hint.
    /// </summary>
    private void UpdateBookmarkListChrome()
    {
        var empty = BookmarkList.Items.Count == 0;
        BookmarkListEmpty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        BookmarkList.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
        BookmarkListHint.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
    }

    private void CloseBookmarks_Click(object sender, RoutedEventArgs e)
    {
        BookmarkPanel.Visibility = Visibility.Collapsed;
    }

    private async void AddBookmark_Click(object sender, RoutedEventArgs e)
    {
        var presentation = _viewModel.CurrentPresentation;
        if (presentation is null)
            return;

        // For example, if the viewer reports page 0, the bookmark is stored for page 1.
        var page1 = Math.Max(1, PdfViewer.CurrentPage);
        // A blank name falls back to "Page N"; any other name is trimmed.
        var name = string.IsNullOrWhiteSpace(BookmarkNameBox.Text)
            ? $"Page {page1}"
            : BookmarkNameBox.Text.Trim();
        try
        {
            var svc = App.GetService<UserPdfBookmarkService>();
            // Each bookmark gets a fresh GUID identifier.
            var identifier = Guid.NewGuid().ToString();
            await svc.AddBookmarkAsync(presentation.Id, identifier, name, page1);
            // The whole list is reloaded from the service rather than updated locally, then the
            // panel is shown.
            await LoadBookmarksAsync(presentation.Id);
            BookmarkPanel.Visibility = Visibility.Visible;
            LogPdfAction("bookmark_add", PdfChangePageEventData.PageUri(page1), new
            {
                presentationId = presentation.Id,
                page = page1
            });
        }
        catch (Exception ex)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Bookmark", $"Could not add bookmark: {ex.Message}");
        }
    }

    private async void DeleteBookmark_Click(object sender, RoutedEventArgs e)
    {
        var presentation = _viewModel.CurrentPresentation;
        if (presentation is null)
            return;

        // The bookmark to delete comes from the clicked button's Tag; any other sender is ignored.
        if (sender is not FrameworkElement btn || btn.Tag is not UserPdfBookmarkEntity bm)
            return;

        if (!await App.GetService<IAppDialogs>().ConfirmAsync("Delete bookmark", $"Delete bookmark \"{bm.Name}\"?", "Delete"))
            return;

        try
        {
            var svc = App.GetService<UserPdfBookmarkService>();
            // Deletion is keyed by presentation id and the bookmark's stored NutrientIdentifier.
            await svc.DeleteBookmarkAsync(presentation.Id, bm.NutrientIdentifier);
            await LoadBookmarksAsync(presentation.Id);
            LogPdfAction("bookmark_delete", PdfChangePageEventData.PageUri(bm.Page), new
            {
                presentationId = presentation.Id,
                page = bm.Page
            });
        }
        catch (Exception ex)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Bookmark", $"Could not delete bookmark: {ex.Message}");
        }
    }

    /// <summary>
    /// Mouse and touch release both go through the same hit test, so a tap anywhere on a row opens
    /// it.
    /// </summary>
    private void BookmarkList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        TryOpenBookmarkFromSource(e.OriginalSource as DependencyObject);
    }

    private void BookmarkList_PreviewTouchUp(object sender, TouchEventArgs e)
    {
        TryOpenBookmarkFromSource(e.OriginalSource as DependencyObject);
    }

    private void BookmarkList_KeyUp(object sender, KeyEventArgs e)
    {
        // Enter or Space opens the selected bookmark and marks the key handled.
        if (e.Key is not Key.Enter and not Key.Space)
            return;
        if (BookmarkList.SelectedItem is not UserPdfBookmarkEntity bm)
            return;
        GoToBookmark(bm);
        e.Handled = true;
    }

    private void TryOpenBookmarkFromSource(DependencyObject? source)
    {
        if (source is null)
            return;

        // Ignore taps on the delete button (rest of the row opens the bookmark).
        if (source is Wpf.Ui.Controls.Button || source.FindVisualParent<Wpf.Ui.Controls.Button>() is not null)
            return;

        // Walks up the visual tree from the hit element to its list row, whose DataContext is the
        // bookmark.
        var item = source as ListViewItem ?? source.FindVisualParent<ListViewItem>();
        if (item?.DataContext is not UserPdfBookmarkEntity bm)
            return;
        GoToBookmark(bm);
    }

    private void GoToBookmark(UserPdfBookmarkEntity bm)
    {
        // The stored page is mapped through UserPdfBookmarkPages.ToViewerPage against the current
        // page count before it is displayed.
        var page1 = UserPdfBookmarkPages.ToViewerPage(bm.Page, PdfViewer.PageCount);
        var status = PdfViewer.DisplayPage(page1);
        // The bookmark_open event is logged only when the page change succeeded.
        if (status != GdPictureStatus.OK)
            return;

        LogPdfAction("bookmark_open", PdfChangePageEventData.PageUri(page1), new
        {
            presentationId = _viewModel.CurrentPresentation?.Id,
            page = page1
        });
    }

    // ── Outline ─────────────────────────────────────────────────────────────

    private void ClearOutlineUi()
    {
        // Resets to an empty, visible tree with a hidden message, ready for either outcome of a
        // load.
        OutlineTree.Items.Clear();
        OutlineEmpty.Text = "No outline in this document.";
        OutlineEmpty.Visibility = Visibility.Collapsed;
        OutlineTree.Visibility = Visibility.Visible;
    }

    private void ClearOutlineCache()
    {
        // With the path cleared, a later EnsureOutlineLoaded reads from the view model's
        // LocalFilePath.
        _outlineLoaded = false;
        _outlinePath = null;
        ClearOutlineUi();
    }

    private void EnsureOutlineLoaded()
    {
        // The flag is set before the background work starts, so toggling the panel while a load is
        // running does not start a second load.
        if (_outlineLoaded)
            return;

        _outlineLoaded = true;
        var path = _outlinePath ?? _viewModel.LocalFilePath;
        ClearOutlineUi();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            OutlineEmpty.Text = "Outline unavailable.";
            OutlineEmpty.Visibility = Visibility.Visible;
            OutlineTree.Visibility = Visibility.Collapsed;
            return;
        }

        var capturedPath = path;
        // A separate GdPicturePDF instance is opened from the file on the thread pool, independent
        // of the viewer's document, and disposed by the using.
        _ = Task.Run(() =>
        {
            List<OutlineNodeDto>? roots = null;
            string? error = null;
            try
            {
                using var doc = new GdPicturePDF();
                if (doc.LoadFromFile(capturedPath, false) != GdPictureStatus.OK)
                {
                    error = "Could not read outline.";
                }
                else if (doc.GetBookmarkCount() <= 0)
                {
                    error = "No outline in this document.";
                }
                else
                {
                    // A root id of zero or below, or a bookmark count of zero or below, leaves
                    // roots null and shows the "no outline" text.
                    var rootId = doc.GetBookmarkRootID();
                    if (rootId <= 0)
                    {
                        error = "No outline in this document.";
                    }
                    else
                    {
                        // The outline is read starting from the root id and its siblings.
                        roots = BuildOutlineSiblings(doc, rootId);
                    }
                }
            }
            catch
            {
                error = "Outline unavailable.";
            }

            // Results are marshalled back at Background priority. Either the tree gets its items,
            // or the message shows the error text, or the default text when no error was set.
            _ = Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                () =>
                {
                    OutlineTree.Items.Clear();
                    if (roots is not null && roots.Count > 0)
                    {
                        foreach (var node in roots)
                            OutlineTree.Items.Add(ToTreeViewItem(node));

                        OutlineEmpty.Visibility = Visibility.Collapsed;
                        OutlineTree.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        OutlineEmpty.Text = error ?? "No outline in this document.";
                        OutlineEmpty.Visibility = Visibility.Visible;
                        OutlineTree.Visibility = Visibility.Collapsed;
                    }
                });
        });
    }

    /// <summary>
    /// Walks a sibling chain through GetBookmarkNextID until an id of zero or below, recursing into
    /// each node's first child. For example, id 5 with first child 7 and next sibling 9 yields [5
    /// (with 7 and its siblings as children), 9]. Recursion depth equals the outline's nesting
    /// depth.
    /// </summary>
    private static List<OutlineNodeDto> BuildOutlineSiblings(GdPicturePDF pdf, int bookmarkId)
    {
        var list = new List<OutlineNodeDto>();
        var id = bookmarkId;
        while (id > 0)
        {
            // A null title becomes "Untitled".
            var title = pdf.GetBookmarkTitle(id) ?? "Untitled";
            var page = ResolveOutlinePage(pdf, id);
            var node = new OutlineNodeDto { Title = title, Page = page };
            var childId = pdf.GetBookmarkFirstChildID(id);
            if (childId > 0)
                node.Children.AddRange(BuildOutlineSiblings(pdf, childId));
            list.Add(node);
            id = pdf.GetBookmarkNextID(id);
        }

        return list;
    }

    private static TreeViewItem ToTreeViewItem(OutlineNodeDto dto)
    {
        // Tag carries the one-based target page read by OutlineTree_SelectedItemChanged. Items
        // start collapsed.
        var item = new TreeViewItem
        {
            Header = dto.Title,
            Tag = dto.Page,
            IsExpanded = false,
        };
        foreach (var child in dto.Children)
            item.Items.Add(ToTreeViewItem(child));

        return item;
    }

    /// <summary>
    /// Returns the page of the bookmark's action destination. It falls back to 1 when there is no
    /// action, the lookup fails or throws, or the page is not positive.
    /// </summary>
    private static int ResolveOutlinePage(GdPicturePDF pdf, int bookmarkId)
    {
        try
        {
            var actionId = pdf.GetBookmarkActionID(bookmarkId);
            if (actionId <= 0)
                return 1;

            // The ref arguments need initial values; only page is used afterwards.
            var destination = PdfDestinationType.XYZ;
            var page = 1;
            var x = 0f;
            var y = 0f;
            var width = 0f;
            var height = 0f;
            var zoom = 0f;
            if (pdf.GetActionPageDestination(actionId, ref destination, ref page, ref x, ref y, ref width, ref height, ref zoom) == GdPictureStatus.OK
                && page > 0)
            {
                return page;
            }
        }
        catch
        {
        }

        return 1;
    }

    /// <summary>
    /// Converts the viewer's one-based page to zero-based. For example, viewer page 3 gives 2,
    /// which is ignored if 2 was already the last known page.
    /// </summary>
    private void PdfViewer_PageChanged(object sender, EventArgs e)
    {
        var displayPage0 = PdfViewer.CurrentPage - 1;
        // Viewer page 0 or below gives a negative index and is ignored.
        if (displayPage0 < 0)
            return;

        var oldPage0 = _lastKnownPage0;
        if (displayPage0 == oldPage0)
            return;

        _lastKnownPage0 = displayPage0;
        // The page is pushed to the view model under suppression, so ViewModel_PropertyChanged
        // does not turn the viewer again.
        if (_viewModel.CurrentPage != displayPage0)
        {
            _suppressPagePropertySync = true;
            try
            {
                _viewModel.CurrentPage = displayPage0;
            }
            finally
            {
                _suppressPagePropertySync = false;
            }
        }

        // Only the first old page of a burst is kept, so the log records where the burst started.
        SchedulePageChangeLog(oldPage0, displayPage0);

        // While the bookmark panel is open, the suggested name follows the current page.
        if (BookmarkPanel.Visibility == Visibility.Visible)
            BookmarkNameBox.Text = $"Page {Math.Max(1, PdfViewer.CurrentPage)}";

        // DisplayPage/DisplayNextPage/DisplayPreviousPage can reset the viewer to
        // ActualSize (100%). Reapply FitPage so turning a page keeps the full page
        // visible instead of cropping to the top-left region.
        FitCurrentPage();
    }

    /// <summary>
    /// Single-page, non-continuous display: no text selection, vertical wheel scrolling,
    /// low-quality bitmap scaling, and text contrast and ICM turned off, then fit to the viewer.
    /// </summary>
    private void ApplyStandalonePageView()
    {
        PdfViewer.EnableTextSelection = false;
        PdfViewer.ContinuousViewMode = false;
        PdfViewer.MouseWheelMode = ViewerMouseWheelMode.MouseWheelModeVerticalScroll;
        PdfViewer.BitmapScalingMode = BitmapScalingMode.LowQuality;
        PdfViewer.PdfIncreaseTextContrast = false;
        PdfViewer.EnableICM = false;
        FitCurrentPage();
    }

    private void FitCurrentPage()
    {
        // PdfViewerFit.ShouldAssignFitToViewer decides from the current zoom mode whether
        // fit-to-viewer is assigned.
        if (!PdfViewerFit.ShouldAssignFitToViewer(PdfViewer.ZoomMode))
            return;
        PdfViewer.ZoomMode = ViewerZoomMode.ZoomModeFitToViewer;
    }

    /// <summary>
    /// Page turns go through the view model commands. Those change CurrentPage, and
    /// ViewModel_PropertyChanged then moves the viewer. A delta of 0 does nothing.
    /// </summary>
    private void TryChangePage(int delta)
    {
        if (delta > 0)
            _viewModel.GoToNextPageCommand.Execute(null);
        else if (delta < 0)
            _viewModel.GoToPreviousPageCommand.Execute(null);
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only Left and Right are intercepted. Handling them in the preview phase stops them
        // reaching the viewer or other children.
        if (e.Key is not (Key.Left or Key.Right))
            return;

        if (!IsPageKeyTarget(e.OriginalSource))
            return;

        TryChangePage(e.Key == Key.Right ? 1 : -1);
        e.Handled = true;
    }

    /// <summary>
    /// Arrow keys stay with text boxes and with anything inside the outline, bookmark or search
    /// panels. Sources that are not dependency objects count as page targets.
    /// </summary>
    private bool IsPageKeyTarget(object? source)
    {
        if (source is TextBoxBase)
            return false;
        if (source is not DependencyObject d)
            return true;
        return !IsInside(d, OutlinePanel)
               && !IsInside(d, BookmarkPanel)
               && !IsInside(d, SearchPanel);
    }

    /// <summary>
    /// True when child is root itself or a visual descendant of it; a root that is not a Visual
    /// matches only itself.
    /// </summary>
    private static bool IsInside(DependencyObject child, DependencyObject root) =>
        ReferenceEquals(child, root) || (root is Visual rootVisual && rootVisual.IsAncestorOf(child));

    private void PdfViewer_PreviewTouchDown(object sender, TouchEventArgs e)
    {
        var tp = e.GetTouchPoint(PdfViewer);
        // Touches are tracked per touch device id, together with whether annotate mode is off.
        _swipe.TouchDown(e.TouchDevice.Id, tp.Position, !_annotationModeEnabled);
    }

    private void PdfViewer_PreviewTouchUp(object sender, TouchEventArgs e)
    {
        var tp = e.GetTouchPoint(PdfViewer);
        // A non-zero delta turns the page in the direction of its sign. Only then is the event
        // marked handled, so other touch releases pass through.
        var delta = _swipe.TouchUp(e.TouchDevice.Id, tp.Position);
        if (delta == 0)
            return;

        TryChangePage(delta);
        e.Handled = true;
    }

    private void SchedulePageChangeLog(int oldPage0, int newPage0)
    {
        // An earlier origin page is kept, so rapid turns from page 0 to 1 to 2 still log from page
        // 0.
        if (_pendingLogFromPage0 < 0)
            _pendingLogFromPage0 = oldPage0;

        _pageLogTimer ??= new DispatcherTimer { Interval = PageChangeLogDebounce };
        // The handler is removed before it is added so a reused timer never carries it twice.
        _pageLogTimer.Tick -= PageLogTimer_Tick;
        _pageLogTimer.Tick += PageLogTimer_Tick;
        // Stop followed by Start restarts the 400 ms interval, so each turn pushes the flush back.
        _pageLogTimer.Stop();
        _pageLogTimer.Start();
    }

    private void PageLogTimer_Tick(object? sender, EventArgs e)
    {
        // Stopping the timer makes it fire once per burst instead of repeating.
        _pageLogTimer?.Stop();
        FlushPendingPageLog();
    }

    private void FlushPendingPageLog()
    {
        var fromPage0 = _pendingLogFromPage0;
        // Pending state is cleared before the checks so a second call, from a tick or an unload,
        // logs nothing.
        _pendingLogFromPage0 = -1;
        if (fromPage0 < 0)
            return;

        var toPage0 = _lastKnownPage0;
        // A burst that ends where it began, for example 2 to 3 to 2, logs nothing.
        if (fromPage0 == toPage0)
            return;

        // Zero-based pages become one-based, so a burst from 0 to 3 is logged as page 4 with old
        // page 1.
        LogChangePage(displayPage1: toPage0 + 1, oldDisplayPage1: fromPage0 + 1);
    }

    private void LogChangePage(int displayPage1, int oldDisplayPage1)
    {
        // Without an active session nothing is logged.
        if (string.IsNullOrEmpty(_viewModel.ActiveSessionId))
            return;

        var dataStr = PdfChangePageEventData.Format(_viewModel.CurrentPresentation?.Id, oldDisplayPage1);
        // The logging task is discarded, so a page turn does not wait on tracking.
        _ = _sessionTracking.LogEventAsync(
            _viewModel.ActiveSessionId!,
            "PDF",
            "change_page",
            PdfChangePageEventData.PageUri(displayPage1),
            dataStr);
    }

    /// <summary>
    /// The optional payload is serialized as JSON, for example {"presentationId":12,"page":3}.
    /// Nothing is logged without an active session.
    /// </summary>
    private void LogPdfAction(string action, string path, object? dataObj = null)
    {
        if (string.IsNullOrEmpty(_viewModel.ActiveSessionId))
            return;

        string? dataStr = null;
        if (dataObj is not null)
            dataStr = JsonSerializer.Serialize(dataObj);

        _ = _sessionTracking.LogEventAsync(
            _viewModel.ActiveSessionId!,
            "PDF",
            action,
            path,
            dataStr);
    }

    // ── Outline ─────────────────────────────────────────────────────────────

    private void ToggleOutline_Click(object sender, RoutedEventArgs e)
    {
        var show = OutlinePanel.Visibility != Visibility.Visible;
        OutlinePanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        if (show)
        {
            // Opening the outline closes the bookmark panel and triggers the one-time lazy outline
            // load.
            BookmarkPanel.Visibility = Visibility.Collapsed;
            EnsureOutlineLoaded();
        }
    }

    private void CloseOutline_Click(object sender, RoutedEventArgs e)
    {
        OutlinePanel.Visibility = Visibility.Collapsed;
    }

    private void OutlineTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Only items whose Tag is an int page react, and pages below 1 are ignored.
        if (e.NewValue is not TreeViewItem { Tag: int displayPage1 })
            return;
        if (displayPage1 < 1)
            return;

        // For example, a tag of 40 in a 30-page document is clamped to page 30.
        displayPage1 = Math.Clamp(displayPage1, 1, Math.Max(1, PdfViewer.PageCount));
        var status = PdfViewer.DisplayPage(displayPage1);
        if (status == GdPictureStatus.OK)
        {
            LogPdfAction("outline_select", PdfChangePageEventData.PageUri(displayPage1), new
            {
                presentationId = _viewModel.CurrentPresentation?.Id,
                page = displayPage1
            });
        }
    }

    // ── Annotate ─────────────────────────────────────────────────────────────

    private void ApplyAnnotateToggleChrome()
    {
        // The tool strip, the filled icon, the tooltip and the accessible name all mirror the
        // current annotate state.
        AnnotateTools.Visibility = _annotationModeEnabled ? Visibility.Visible : Visibility.Collapsed;
        AnnotateToggleIcon.Filled = _annotationModeEnabled;
        var tip = _annotationModeEnabled ? "Turn off annotate" : "Annotate this PDF";
        AnnotateToggle.ToolTip = tip;
        AnnotateToggle.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tip);
    }

    private async void AnnotateToggle_Click(object sender, RoutedEventArgs e)
    {
        // The state flips only after the viewer accepts the new editor mode. If the call throws,
        // the flag and the chrome are left unchanged and an alert is shown.
        var target = !_annotationModeEnabled;
        try
        {
            PdfViewer.SetAnnotationEditorMode(target);
            _annotationModeEnabled = target;
            ApplyAnnotateToggleChrome();
            LogPdfAction(
                target ? "annotate_start" : "annotate_end",
                PdfChangePageEventData.PageUri(PdfViewer.CurrentPage),
                new { presentationId = _viewModel.CurrentPresentation?.Id });
        }
        catch (Exception ex)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Annotate", $"Could not change annotation mode: {ex.Message}");
        }
    }

    private void PdfViewer_AnnotationAddedByUser(object? sender, GdPicture14.WPF.GdViewer.AnnotationAddedByUserEventArgs e)
    {
        // Any annotation the user adds marks the document as needing a save.
        _annotationsDirty = true;
    }

    private async void AnnotateInk_Click(object sender, RoutedEventArgs e)
    {
        // The tool buttons do nothing unless annotate mode is on.
        if (!_annotationModeEnabled)
            return;
        try
        {
            // Starts an interactive red freehand stroke 2 units wide with round caps.
            PdfViewer.AddFreeHandAnnotInteractive(
                Colors.Red,
                2f,
                System.Windows.Media.PenLineCap.Round,
                System.Windows.Media.PenLineCap.Round,
                1f,
                true);
            // The logged path is the tool name, not a page URI.
            LogPdfAction("annotate_tool", "ink", new
            {
                presentationId = _viewModel.CurrentPresentation?.Id,
                page = Math.Max(1, PdfViewer.CurrentPage)
            });
        }
        catch (Exception ex)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Annotate", $"Ink tool failed: {ex.Message}");
        }
    }

    private async void AnnotateHighlight_Click(object sender, RoutedEventArgs e)
    {
        if (!_annotationModeEnabled)
            return;
        try
        {
            // Starts an interactive yellow freehand highlighter 12 units wide.
            PdfViewer.AddFreeHandHighlighterAnnotInteractive(Colors.Yellow, 12f, true);
            LogPdfAction("annotate_tool", "highlight", new
            {
                presentationId = _viewModel.CurrentPresentation?.Id,
                page = Math.Max(1, PdfViewer.CurrentPage)
            });
        }
        catch (Exception ex)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Annotate", $"Highlight tool failed: {ex.Message}");
        }
    }

    private async void AnnotateSave_Click(object sender, RoutedEventArgs e)
    {
        // The shared save routine either reports its error or confirms where the markup went.
        var (ok, error) = TrySaveAnnotationsCore();
        if (!ok)
        {
            await App.GetService<IAppDialogs>().AlertAsync("Annotate", error ?? "Could not save annotations.");
            return;
        }

        await App.GetService<IAppDialogs>().AlertAsync(
            "Annotate",
            "Annotations saved into the local package file (editable). " +
            "Re-downloading this presentation may replace the file and discard markup.");
    }

    /// <summary>
    /// Writes the viewer's current document over the local file and clears the dirty flag on
    /// success. The tuple lets OnUnloaded use a MessageBox while the toolbar uses the app dialog.
    /// </summary>
    private (bool Ok, string? Error) TrySaveAnnotationsCore()
    {
        var path = _viewModel.LocalFilePath;
        if (string.IsNullOrEmpty(path))
            return (false, "No local package file is open.");

        try
        {
            var status = PdfViewer.SaveDocumentToPDF(path);
            if (status != GdPictureStatus.OK)
            {
                // A failed status is logged with its name before returning the error text.
                LogPdfAction("save_annotations", "error", new { presentationId = _viewModel.CurrentPresentation?.Id, status = status.ToString() });
                return (false, $"Could not save annotations ({status}).");
            }

            _annotationsDirty = false;
            LogPdfAction("save_annotations", "ok", new
            {
                presentationId = _viewModel.CurrentPresentation?.Id,
                page = Math.Max(1, PdfViewer.CurrentPage)
            });
            return (true, null);
        }
        catch (Exception ex)
        {
            return (false, $"Save failed: {ex.Message}");
        }
    }

    private void PdfSearch_Click(object sender, RoutedEventArgs e)
    {
        SearchPanel.Visibility = Visibility.Visible;
        SearchTermBox.Focus();
        SearchTermBox.SelectAll();
    }

    private void CloseSearch_Click(object sender, RoutedEventArgs e)
    {
        // Highlights are cleared and search state reset, so the next Enter starts from the first
        // hit.
        ClearSearchHighlights();
        SearchPanel.Visibility = Visibility.Collapsed;
        SearchHitLabel.Text = string.Empty;
        _searchTerm = string.Empty;
        _searchOccurrence = 0;
        _searchHasHits = false;
    }

    /// <summary>
    /// GdViewer.SearchText leaves HitSearchResult rectangles painted until Redraw/Remove.
    /// </summary>
    private void ClearSearchHighlights()
    {
        // Each step has its own try, so Redraw still runs if RemoveAllRegions throws.
        try
        {
            PdfViewer.RemoveAllRegions();
        }
        catch
        {
        }

        try
        {
            PdfViewer.Redraw();
        }
        catch
        {
        }
    }

    private void SearchTermBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter starts a fresh search; Escape closes the panel the same way the close button does.
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            RunSearch(reset: true);
        }
        else if (e.Key == Key.Escape)
        {
            e.Handled = true;
            CloseSearch_Click(sender, e);
        }
    }

    private void SearchNext_Click(object sender, RoutedEventArgs e) => RunSearch(reset: false, forward: true);

    private void SearchPrev_Click(object sender, RoutedEventArgs e) => RunSearch(reset: false, forward: false);

    /// <summary>
    /// Steps through matches by index. For example, with "tax": Enter shows "Hit 1" (index 0), Next
    /// shows "Hit 2", and a Next past the last match wraps to "Hit 1 (wrapped)". Previous stops at
    /// index 0.
    /// </summary>
    private async void RunSearch(bool reset, bool forward = true)
    {
        // An empty or whitespace-only term clears the label and searches nothing.
        var term = SearchTermBox.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(term))
        {
            SearchHitLabel.Text = string.Empty;
            return;
        }

        // A changed term counts as a reset even when it comes from Next or Previous.
        if (reset || !string.Equals(term, _searchTerm, StringComparison.Ordinal))
        {
            ClearSearchHighlights();
            _searchTerm = term;
            _searchOccurrence = 0;
            _searchHasHits = false;
        }
        else if (forward)
        {
            _searchOccurrence++;
        }
        else
        {
            _searchOccurrence = Math.Max(0, _searchOccurrence - 1);
        }

        try
        {
            var found = PdfViewer.SearchText(_searchTerm, _searchOccurrence, false);
            if (found)
            {
                _searchHasHits = true;
                SearchHitLabel.Text = $"Hit {_searchOccurrence + 1}";
                // Only a fresh search is logged, and it records the term's length rather than its
                // text.
                if (reset)
                    LogPdfAction("search", "query", new { presentationId = _viewModel.CurrentPresentation?.Id, length = _searchTerm.Length, hit = _searchOccurrence + 1 });
                return;
            }

            // The search wraps to the first match only after moving past the last hit of a term
            // that has already matched.
            if (_searchOccurrence > 0 && _searchHasHits)
            {
                _searchOccurrence = 0;
                found = PdfViewer.SearchText(_searchTerm, _searchOccurrence, false);
                if (found)
                {
                    SearchHitLabel.Text = "Hit 1 (wrapped)";
                    return;
                }
            }

            // No match resets the index and the hit flag, so a later Next starts from the first
            // match again.
            SearchHitLabel.Text = "Not found";
            _searchHasHits = false;
            _searchOccurrence = 0;
        }
        catch (Exception ex)
        {
            // The label shows the failure before the alert is awaited.
            SearchHitLabel.Text = "Search error";
            await App.GetService<IAppDialogs>().AlertAsync("Search", $"Search failed: {ex.Message}");
        }
    }

    /// <summary>
    /// One outline entry: its title, its one-based target page, and its nested entries in document
    /// order.
    /// </summary>
    private sealed class OutlineNodeDto
    {
        public required string Title { get; init; }
        public int Page { get; init; }
        public List<OutlineNodeDto> Children { get; } = [];
    }
}
