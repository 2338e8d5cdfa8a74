/*
 * Thumbnail load state, separating offline unavailability from other unavailability.
 */
namespace ZaltaNix.Services;

public enum EmailFragmentThumbnailStatus
{
    Loading,
    Ready,
    OfflineUnavailable,
    Unavailable,
}
