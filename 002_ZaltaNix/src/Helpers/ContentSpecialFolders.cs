/*
 * Defines the negative ids and display names of the content library's special folders, plus the
 * filter rules for Favorites and All.
 */
namespace ZaltaNix.Helpers;

public static class ContentSpecialFolders
{
    public const int Home = -1;
    public const int Favorites = -2;
    public const int MyContent = -4;
    public const int New = -5;
    public const int All = -6;
    public const int Playlists = -8;

    public const string HomeName = "Home";
    public const string AllName = "All Files";
    public const string PlaylistsName = "Playlists";

    public static bool IsSpecialFolderId(int id) =>
        id is Home or Favorites or MyContent or New or All or Playlists;

    /// <summary>
    /// Any id outside the six constants, real folder ids included, shows as Home.
    /// </summary>
    public static string DisplayName(int specialFolderId) =>
        specialFolderId switch
        {
            Home => HomeName,
            Favorites => "Favorites",
            MyContent => "My Content",
            New => "New",
            All => AllName,
            Playlists => PlaylistsName,
            _ => HomeName,
        };

    /// <summary>
    /// Expiry is strict, so an item whose expiresAt equals utcNow is excluded, while a null
    /// expiresAt never expires.
    /// </summary>
    public static bool MatchesFavorites(bool isBookmarked, DateTime? expiresAt, DateTime utcNow) =>
        isBookmarked && (expiresAt is null || expiresAt > utcNow);

    public static bool MatchesAll(DateTime? expiresAt, DateTime utcNow) =>
        expiresAt is null || expiresAt > utcNow;
}
