namespace ZaltaNix.Helpers;

using ZaltaNix.Localization;
using ZaltaNix.Services;

/// <summary>
/// The one user-facing wording for a failed playlist edit, however it reached the UI.
/// </summary>
public static class PlaylistEditMessages
{
    /// <summary>Message for a failed playlist edit: the exception's own, else the code's.</summary>
    public static string For(Exception ex)
    {
        // Order matters: a rejected name is checked before the general edit exception, so a
        // subclass of it would still reach its own arm first.
        return ex switch
        {
            PlaylistNameRejectedException named => string.IsNullOrWhiteSpace(named.Message)
                ? Strings.Playlist_CouldNotSave
                : named.Message,

            PlaylistEditException edit => For(edit.Code),

            _ => Strings.Playlist_CouldNotSave,
        };
    }

    /// <summary>
    /// Message for a typed server refusal. Unknown codes, and <c>Unknown</c> itself, fall back to the
    /// same generic line a transport failure shows.
    /// </summary>
    public static string For(PlaylistEditCode code) =>
        code switch
        {
            PlaylistEditCode.TeamNotEditable => Strings.Playlist_TeamNotEditable,
            PlaylistEditCode.AlreadyInPlaylist => Strings.Playlist_AlreadyIn,
            PlaylistEditCode.NotInPlaylist => Strings.Playlist_NotIn,
            PlaylistEditCode.PlaylistGone => Strings.Playlist_Gone,
            PlaylistEditCode.EmptyName => Strings.Playlist_EnterName,
            _ => Strings.Playlist_CouldNotSave,
        };
}
