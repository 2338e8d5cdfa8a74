/*
 * True unless the viewer's zoom mode is already fit-to-viewer.
 */
using GdPicture14;

namespace ZaltaNix.Views.Content.Viewer.Pdf;

internal static class PdfViewerFit
{
    public static bool ShouldAssignFitToViewer(ViewerZoomMode mode)
    {
        return mode != ViewerZoomMode.ZoomModeFitToViewer;
    }
}
