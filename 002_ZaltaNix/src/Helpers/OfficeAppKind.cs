namespace ZaltaNix.Helpers;

/// <summary>Classifies a standalone Office file (.pptx/.xlsx/.docx) for the viewer.</summary>
public enum OfficeAppKind
{
    /// <summary>
    /// Used only for standalone .pptx, .xlsx and .docx files opened in the viewer.
    /// </summary>
    PowerPoint,
    Excel,
    Word,
}
