/*
 * Shows a PDF file in a GdViewer as a single-page overlay, opening it when the control loads and
 * closing it through Dispose when it unloads. A missing file or a non-OK open status is reported
 * through Failed instead of being thrown. Left and Right keys and touch swipes both go through
 * TryChangePage, and every page change refits the page to the viewer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GdPicture14;
using GdPicture14.WPF;
using ZaltaNix.Localization;
using ZaltaNix.Views.Content.Viewer.Pdf;

namespace ZaltaNix.Views.Content.Viewer.Web;

/// <summary>GdViewer-backed single-page PDF overlay preview.</summary>
public sealed partial class InPresentationPdfView : UserControl, IDisposable
{
    /// <summary>Raised when the PDF cannot be shown; control stays empty (no fallback surface).</summary>
    public event EventHandler<string>? Failed;

    private readonly string _filePath;
    /// <summary>
    /// Tracks touches by device id; TouchUp returns a signed page step, or zero when no swipe is
    /// recognised.
    /// </summary>
    private readonly PdfViewerPageGesture _swipe = new();
    /// <summary>
    /// Makes Dispose run once and stops OpenDocument from acting after teardown.
    /// </summary>
    private bool _disposed;

    public InPresentationPdfView(string filePath)
    {
        _filePath = filePath;
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        OpenDocument();
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        Dispose();
    }

    private void OpenDocument()
    {
        if (_disposed)
        {
            return;
        }

        if (!File.Exists(_filePath))
        {
            Failed?.Invoke(this, Strings.Viewer_Pdf_FileNotFound);
            return;
        }

        // The file is opened with an empty password string.
        var status = PdfViewer.DisplayFromFile(_filePath, "");
        if (status != GdPictureStatus.OK)
        {
            Failed?.Invoke(this, $"Could not open PDF ({status}).");
            return;
        }

        ApplyOverlayPageView();
    }

    private void ApplyOverlayPageView()
    {
        PdfViewer.EnableTextSelection = false;
        // Non-continuous mode shows one page at a time, which the page stepping below depends on.
        PdfViewer.ContinuousViewMode = false;
        PdfViewer.MouseWheelMode = ViewerMouseWheelMode.MouseWheelModeVerticalScroll;
        PdfViewer.BitmapScalingMode = System.Windows.Media.BitmapScalingMode.LowQuality;
        PdfViewer.PdfIncreaseTextContrast = false;
        PdfViewer.EnableICM = false;
        FitCurrentPage();
    }

    private void FitCurrentPage()
    {
        // The fit zoom is assigned only when the helper reports that the current zoom mode calls
        // for it.
        if (!PdfViewerFit.ShouldAssignFitToViewer(PdfViewer.ZoomMode))
        {
            return;
        }

        PdfViewer.ZoomMode = ViewerZoomMode.ZoomModeFitToViewer;
    }

    private void PdfViewer_PageChanged(object? sender, EventArgs e)
    {
        FitCurrentPage();
    }

    private void TryChangePage(int delta)
    {
        // Pages are 1-based; for example, on page 3 of 5, a delta of +1 gives 4 and calls
        // DisplayNextPage, while a target of 0 or 6 is ignored.
        var target = PdfViewer.CurrentPage + delta;
        if (target < 1 || target > PdfViewer.PageCount)
        {
            return;
        }

        if (target == PdfViewer.CurrentPage + 1)
        {
            PdfViewer.DisplayNextPage();
        }
        else if (target == PdfViewer.CurrentPage - 1)
        {
            PdfViewer.DisplayPreviousPage();
        }
        else
        {
            // Any other distance jumps straight to the target page.
            PdfViewer.DisplayPage(target);
        }
    }

    private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key is not (Key.Left or Key.Right))
        {
            return;
        }

        TryChangePage(e.Key == Key.Right ? 1 : -1);
        // Marked handled so the arrow keys do not also reach other handlers.
        e.Handled = true;
    }

    private void PdfViewer_PreviewTouchDown(object sender, TouchEventArgs e)
    {
        _swipe.TouchDown(e.TouchDevice.Id, e.GetTouchPoint(PdfViewer).Position, true);
    }

    private void PdfViewer_PreviewTouchUp(object sender, TouchEventArgs e)
    {
        var delta = _swipe.TouchUp(e.TouchDevice.Id, e.GetTouchPoint(PdfViewer).Position);
        // A zero step means no swipe, so the touch is left unhandled for the viewer.
        if (delta == 0)
        {
            return;
        }

        TryChangePage(delta);
        e.Handled = true;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // Unhooking Loaded means the control does not reopen the file if it is loaded again.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
        try
        {
            // Any exception from closing the document is swallowed so that disposal still
            // completes.
            PdfViewer.CloseDocument();
        }
        catch
        {
            // The GdViewer control may already be torn down.
        }
    }
}
