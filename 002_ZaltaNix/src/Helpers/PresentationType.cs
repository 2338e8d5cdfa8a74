namespace ZaltaNix.Helpers;

/// <summary>Content kind of a presentation.</summary>
public enum PresentationType
{
    /// <summary>
    /// Unknown is for any content kind that does not match a listed type.
    /// </summary>
    Html,
    Pdf,
    EPub,
    Video,
    PowerPoint,
    Excel,
    Url,
    Word,
    Image,
    Unknown,
}
