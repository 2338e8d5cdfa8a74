/*
 * Shows the bitmap for ImageUrl using ImageCacheService. ScheduleLoad first tries TryGetFromMemory
 * and paints a hit synchronously; otherwise it starts LoadAsync, which awaits
 * GetDecodedBitmapAsync and, if that returns null, retries once after 400 ms. Each async load
 * captures an incremented _loadGeneration and the token of a fresh _loadCts, and it drops any
 * result whose generation is stale or whose token was cancelled, so only the newest request
 * paints. The placeholder is visible while nothing is painted, and the shimmer storyboard starts
 * only if the same load is still pending after SkeletonDelayMs. A URL change, Loaded, becoming
 * visible, or the cache's CacheGenerationChanged event (subscribed on Loaded, removed on Unloaded)
 * each trigger ScheduleLoad.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ZaltaNix.Services;

namespace ZaltaNix.Controls;

/// <summary>
/// Cache-backed image with a lightweight shimmer placeholder.
/// Memory-cached hits paint synchronously; misses show a delayed
/// skeleton pulse (only for genuinely slow loads).
/// </summary>
public sealed partial class CachedThumbnailImage : UserControl
{
    /// <summary>
    /// Every change goes through OnImageUrlChanged to ScheduleLoad, so setting this property
    /// starts, reuses or clears a load right away.
    /// </summary>
    public static readonly DependencyProperty ImageUrlProperty =
        DependencyProperty.Register(
            nameof(ImageUrl),
            typeof(string),
            typeof(CachedThumbnailImage),
            new PropertyMetadata(null, OnImageUrlChanged));

    /// <summary>
    /// There is no change callback, so changing only the width does not reload; the new width is
    /// used at the next ScheduleLoad, which treats values of zero or less as 520.
    /// </summary>
    public static readonly DependencyProperty DecodePixelWidthProperty =
        DependencyProperty.Register(
            nameof(DecodePixelWidth),
            typeof(int),
            typeof(CachedThumbnailImage),
            new PropertyMetadata(520));

    /// <summary>
    /// The callback copies changes onto ImageElement; WPF does not invoke it for the default value,
    /// so this code never pushes UniformToFill itself.
    /// </summary>
    public static readonly DependencyProperty StretchProperty =
        DependencyProperty.Register(
            nameof(Stretch),
            typeof(Stretch),
            typeof(CachedThumbnailImage),
            new PropertyMetadata(Stretch.UniformToFill, OnStretchChanged));

    /// <summary>
    /// Belongs to the load in flight. CancelLoad cancels, disposes and nulls it, and
    /// ShowPlaceholder borrows its token so the shimmer delay is cancelled along with the load.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    /// <summary>
    /// Example: load A captures 1, the URL changes and load B captures 2; when A's await finishes,
    /// 1 != 2, so A returns without painting.
    /// </summary>
    private int _loadGeneration;
    /// <summary>
    /// Set only in ApplyBitmap. Together with ImageElement.Source, it tells ScheduleLoad, OnLoaded
    /// and OnCacheGenerationChanged that this URL is already on screen.
    /// </summary>
    private string? _loadedUrl;
    private int _loadedDecodeWidth;
    /// <summary>
    /// Filled lazily by TryCache and kept once it is non-null.
    /// </summary>
    private ImageCacheService? _cache;
    private Storyboard? _skeleton;

    /// <summary>Shimmer is suppressed for cache misses that finish quickly.</summary>
    public const int SkeletonDelayMs = 180;

    public CachedThumbnailImage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Virtualized zones black out when scrolled back into view; re-paint
        // from cache whenever the control becomes visible.
        if (IsVisible
            && ImageElement.Source == null
            && !string.IsNullOrWhiteSpace(ImageUrl))
        {
            // Source is null here, so ScheduleLoad's already-painted check cannot skip the load.
            ScheduleLoad();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var cache = TryCache();
        if (cache != null)
        {
            // Removing the handler before adding it leaves a single subscription, even when Loaded
            // fires more than once for the same instance.
            cache.CacheGenerationChanged -= OnCacheGenerationChanged;
            cache.CacheGenerationChanged += OnCacheGenerationChanged;
        }

        // ScheduleLoad itself checks the memory cache first, so a live hit
        // paints synchronously with no placeholder flicker.
        if (!string.IsNullOrWhiteSpace(ImageUrl)
            && (!string.Equals(_loadedUrl, ImageUrl, StringComparison.Ordinal)
                || ImageElement.Source == null))
        {
            ScheduleLoad();
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        var cache = TryCache();
        if (cache != null)
        {
            // Detaching stops the cache event from reaching, and keeping alive, an unloaded
            // control; CancelLoad then ends the pending load and its shimmer.
            cache.CacheGenerationChanged -= OnCacheGenerationChanged;
        }
        CancelLoad();
        StopSkeleton();
    }

    /// <summary>
    /// Ignores the event when no URL is set or the current URL is already painted. Otherwise it
    /// queues ScheduleLoad on the control's Dispatcher instead of calling it inline.
    /// </summary>
    private void OnCacheGenerationChanged(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(ImageUrl))
        {
            return;
        }

        // Decode width is not compared here, so a painted image for the same URL at another width
        // is left as it is.
        if (ImageElement.Source != null
            && string.Equals(_loadedUrl, ImageUrl, StringComparison.Ordinal))
        {
            return;
        }

        Dispatcher.BeginInvoke(new Action(ScheduleLoad));
    }

    public string? ImageUrl
    {
        get => (string?)GetValue(ImageUrlProperty);
        set => SetValue(ImageUrlProperty, value);
    }

    public int DecodePixelWidth
    {
        get => (int)GetValue(DecodePixelWidthProperty);
        set => SetValue(DecodePixelWidthProperty, value);
    }

    public Stretch Stretch
    {
        get => (Stretch)GetValue(StretchProperty);
        set => SetValue(StretchProperty, value);
    }

    private static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CachedThumbnailImage)d;
        control.ImageElement.Stretch = (Stretch)e.NewValue;
    }

    private static void OnImageUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CachedThumbnailImage)d;
        control.ScheduleLoad();
    }

    /// <summary>
    /// Runs in this order: skip a repaint that is already done, cancel the previous load, clear the
    /// image on an empty URL, paint a memory hit synchronously, and otherwise start an async load.
    /// </summary>
    private void ScheduleLoad()
    {
        var url = ImageUrl;
        // Example: DecodePixelWidth 0 or -1 gives 520.
        var decodeWidth = DecodePixelWidth > 0 ? DecodePixelWidth : 520;

        // All four conditions must hold. For example, the same URL with a width change from 520 to
        // 260 falls through and reloads.
        if (!string.IsNullOrWhiteSpace(url)
            && string.Equals(_loadedUrl, url, StringComparison.Ordinal)
            && _loadedDecodeWidth == decodeWidth
            && ImageElement.Source != null)
        {
            return;
        }

        // Cancelling before the memory check means an older async load cannot overwrite a
        // synchronous hit painted just below.
        CancelLoad();

        if (string.IsNullOrWhiteSpace(url))
        {
            _loadedUrl = null;
            ClearImage();
            return;
        }

        var cache = TryCache();
        if (cache != null
            && cache.TryGetFromMemory(url, decodeWidth, out var cached)
            && cached != null)
        {
            // No generation bump is needed on this path, because the older load's token was
            // already cancelled above.
            ApplyBitmap(cached, url, decodeWidth);
            return;
        }

        // The task is discarded. LoadAsync catches exceptions inside its own try block and reports
        // failures by showing the placeholder.
        var generation = ++_loadGeneration;
        _loadCts = new CancellationTokenSource();
        var token = _loadCts.Token;
        _ = LoadAsync(url, decodeWidth, generation, token);
    }

    /// <summary>
    /// Uses the url, width, generation and token captured by ScheduleLoad. Every await resumes on
    /// the UI thread (ConfigureAwait(true)) because the continuations touch ImageElement.
    /// </summary>
    private async Task LoadAsync(
        string url,
        int decodeWidth,
        int generation,
        CancellationToken token)
    {
        try
        {
            // A URL change leaves the previous image on screen until the new bitmap is applied;
            // the placeholder appears only when nothing is painted.
            if (ImageElement.Source == null)
            {
                ShowPlaceholder(showSkeleton: true);
            }

            var cache = TryCache();
            if (cache == null)
            {
                // Returns with the placeholder shown; a later Loaded, visibility change or cache
                // event calls ScheduleLoad again while Source is null.
                return;
            }

            var bitmap = await cache
                .GetDecodedBitmapAsync(url, decodeWidth, token)
                .ConfigureAwait(true);

            // The token covers CancelLoad, and the generation covers a newer load. Either one
            // means this result is discarded.
            if (token.IsCancellationRequested || generation != _loadGeneration)
            {
                return;
            }

            if (bitmap != null)
            {
                ApplyBitmap(bitmap, url, decodeWidth);
                return;
            }

            // Sync/download can land seconds later (lazy sync revalidates a
            // cached thumb, or an off-screen prefetch stores the file).
            if (ImageElement.Source == null && !token.IsCancellationRequested)
            {
                // Example: the first lookup returns null at time t, the retry runs at t + 400 ms,
                // and if it is null again the static placeholder stays. Cancelling during the
                // delay throws OperationCanceledException, which is swallowed below.
                await Task
                    .Delay(400, token)
                    .ConfigureAwait(true);

                if (generation != _loadGeneration || token.IsCancellationRequested)
                {
                    return;
                }

                bitmap = await cache
                    .GetDecodedBitmapAsync(url, decodeWidth, token)
                    .ConfigureAwait(true);

                if (generation != _loadGeneration || token.IsCancellationRequested)
                {
                    return;
                }

                if (bitmap != null)
                {
                    ApplyBitmap(bitmap, url, decodeWidth);
                    return;
                }

                if (ImageElement.Source == null)
                {
                    // With showSkeleton false, ShowPlaceholder only calls StopSkeleton, which ends
                    // any shimmer the first attempt started.
                    ShowPlaceholder(showSkeleton: false);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // Any other failure shows the static placeholder, but only for the current load and
            // only when nothing is painted.
            if (generation == _loadGeneration && ImageElement.Source == null)
            {
                ShowPlaceholder(showSkeleton: false);
            }
        }
    }

    /// <summary>
    /// Recording url and width here, at the moment of painting, is what later lets ScheduleLoad
    /// skip identical requests.
    /// </summary>
    private void ApplyBitmap(BitmapImage bitmap, string url, int decodeWidth)
    {
        ImageElement.Source = bitmap;
        ImageElement.Visibility = Visibility.Visible;
        Placeholder.Visibility = Visibility.Collapsed;
        StopSkeleton();
        _loadedUrl = url;
        _loadedDecodeWidth = decodeWidth;
    }

    /// <summary>
    /// Source must be nulled first, because ShowPlaceholder returns early while an image is set.
    /// </summary>
    private void ClearImage()
    {
        ImageElement.Source = null;
        ShowPlaceholder(showSkeleton: false);
    }

    private void ShowPlaceholder(bool showSkeleton)
    {
        // Never override an already-painted image with the skeleton.
        if (ImageElement.Source != null)
        {
            return;
        }

        ImageElement.Visibility = Visibility.Collapsed;
        Placeholder.Visibility = Visibility.Visible;
        StopSkeleton();

        if (showSkeleton)
        {
            // Only LoadAsync asks for the skeleton, after ScheduleLoad has created _loadCts, so
            // the shimmer shares that load's token and generation.
            var cts = _loadCts;
            if (cts != null && !cts.IsCancellationRequested)
            {
                _ = StartShimmerWhenStillWaitingAsync(_loadGeneration, cts.Token);
            }
        }
    }

    /// <summary>
    /// Example: if the cache answers in 120 ms, ApplyBitmap sets Source before the 180 ms check and
    /// no shimmer starts. If it answers in 300 ms, the shimmer runs from 180 ms until ApplyBitmap
    /// stops it.
    /// </summary>
    private async Task StartShimmerWhenStillWaitingAsync(int generation, CancellationToken token)
    {
        try
        {
            await Task
                .Delay(SkeletonDelayMs, token)
                .ConfigureAwait(true);

            if (generation != _loadGeneration || token.IsCancellationRequested)
            {
                return;
            }

            if (ImageElement.Source != null)
            {
                return;
            }

            StartSkeleton();
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void StartSkeleton()
    {
        if (ImageElement.Source != null)
        {
            return;
        }

        try
        {
            // isControllable: true, with this as the containing object, is what lets
            // StopSkeleton's Stop(this) halt the storyboard. Animation errors are ignored, and the
            // placeholder still shows.
            SkeletonBoard()?.Begin(this, isControllable: true);
        }
        catch
        {
        }
    }

    private void StopSkeleton()
    {
        try
        {
            SkeletonBoard()?.Stop(this);
        }
        catch
        {
        }
    }

    /// <summary>
    /// A failed lookup leaves _cache null, so the next call tries App.GetService again.
    /// </summary>
    private ImageCacheService? TryCache()
    {
        if (_cache != null)
        {
            return _cache;
        }

        try
        {
            _cache = App.GetService<ImageCacheService>();
        }
        catch
        {
            // Cache service not yet initialized.
        }

        return _cache;
    }

    /// <summary>
    /// ??= stores null when the resource is not found, so the lookup repeats on later calls until
    /// it succeeds.
    /// </summary>
    private Storyboard? SkeletonBoard()
        => _skeleton ??= TryFindResource("SkeletonStoryboard") as Storyboard;

    private void CancelLoad()
    {
        try
        {
            _loadCts?.Cancel();
        }
        catch
        {
        }

        // Nulling after Dispose lets ShowPlaceholder see there is no load, and the next
        // ScheduleLoad creates a fresh source.
        _loadCts?.Dispose();
        _loadCts = null;
        StopSkeleton();
    }
}
