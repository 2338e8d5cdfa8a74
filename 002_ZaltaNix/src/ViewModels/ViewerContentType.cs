namespace ZaltaNix.ViewModels;

/// <summary>Which kind of content the viewer shows.</summary>
public enum ViewerContentType
{
    /// <summary>
    /// Loading and Downloading both show progress, but only Downloading shows a progress bar.
    /// </summary>
    Loading,          // File still loading - show progress
    Downloading,      // Actively downloading - show progress bar
    Pdf,
    Html,
    Video,
    Image,
    Office,           // Office file (pptx/docx/xlsx)
    Error,
    Unsupported
}
