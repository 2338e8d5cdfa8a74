using System.Windows.Media.Imaging;

namespace ZaltaNix.Services;

/// <summary>One fragment thumbnail load: its status, and the frozen image when it is Ready.</summary>
public sealed record EmailFragmentThumbnailResult(EmailFragmentThumbnailStatus Status, BitmapImage? Image);
