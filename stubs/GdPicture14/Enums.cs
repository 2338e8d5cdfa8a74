// Stand-in for the GdPicture14 enumerations (GdPicture.NET is not served by NuGet here): the values this program uses and
// the ones the stand-in itself returns.
namespace GdPicture14;

/// <summary>Result of an SDK call.</summary>
public enum GdPictureStatus
{
    OK = 0,
    GenericError = 1,
    InvalidParameter = 2,
    WrongState = 8,
    FileNotFound = 10,
}

/// <summary>How the viewer sizes the page.</summary>
public enum ViewerZoomMode
{
    ZoomMode100,
    ZoomModeFitToViewer,
}

/// <summary>What the mouse wheel does in the viewer.</summary>
public enum ViewerMouseWheelMode
{
    MouseWheelModeZoom,
    MouseWheelModeVerticalScroll,
}

/// <summary>The view a PDF destination asks for (PDF 32000-1, 12.3.2.2): the one value the program passes.</summary>
public enum PdfDestinationType
{
    XYZ,
}
