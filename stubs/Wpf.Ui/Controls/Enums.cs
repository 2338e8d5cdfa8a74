// Stand-in for WPF-UI (not served by NuGet here): the enumerations of Wpf.Ui.Controls, with only the
// values this program names.
namespace Wpf.Ui.Controls;

/// <summary>Fluent System Icons (regular) that the program shows; <see cref="Empty"/> is no icon.</summary>
public enum SymbolRegular
{
    Empty = 0,
    Add24, Alert16, Alert20, ArrowClockwise24, ArrowDownload24, ArrowLeft24, ArrowNext24, ArrowPrevious24,
    Bookmark24, Bug24, Building24, Camera24, Checkmark24, CheckmarkCircle24, ChevronDown24, ChevronRight24,
    ChevronUp24, Delete20, Delete24, Dismiss24, DismissCircle24, DocFile24, DocumentGlobe24, Edit24,
    ErrorCircle24, Filter24, Folder24, FolderOpen24, Grid24, GridDots24, Heart24, Highlight24, Home24,
    ImageAdd24, ImageOff24, Info24, List24, LocalLanguage24, LockClosed24, LockOpen24, Mail24, MailInboxAll24,
    PanelLeftContract20, PanelLeftExpand20, Pause24, Pen24, People24, Person24, Pin24, Play24, PptFile24,
    QuestionCircle24, Save24, Scan24, Search24, Share24, ShieldCheckmark24, ShieldQuestion24, SkipBack1024,
    SkipForward1024, Sparkle24, SparkleMultiple24, Speaker224, SpeakerMute24, Tag24, TextBulletListLtr24,
    TextBulletListTree24, Translate24, Warning24, XlsFile24,
}

/// <summary>Look of a button or a snackbar.</summary>
public enum ControlAppearance
{
    Primary,
    Secondary,
    Danger,
    Success,
    Transparent,
}

/// <summary>Fluent type ramp step of a <see cref="TextBlock"/>.</summary>
public enum FontTypography
{
    Caption,
    Body,
    BodyStrong,
    Subtitle,
    Title,
}

/// <summary>Text colour of a <see cref="TextBlock"/>.</summary>
public enum TextColor
{
    Primary,
    Secondary,
}

public enum InfoBarSeverity
{
    Informational,
    Error,
}

/// <summary>Button of a <see cref="ContentDialog"/>.</summary>
public enum ContentDialogButton
{
    Primary,
    Close,
}

/// <summary>How a <see cref="ContentDialog"/> was closed: <see cref="None"/> for the close button or Escape.</summary>
public enum ContentDialogResult
{
    None,
    Primary,
}

public enum WindowBackdropType
{
    None,
    Mica,
}

public enum ThumbRateState
{
    None,
    Liked,
    Disliked,
}

public enum NumberBoxSpinButtonPlacementMode
{
    Inline,
}

public enum NumberBoxValidationMode
{
    InvalidInputOverwritten,
}
