/*
 * Records for a CRM contact sync: a user's team, and the outcome with an optional alert.
 */
namespace ZaltaNix.Services;

public sealed record UserContactCrmTeam(int UserId, string DisplayName);

public sealed record UserContactCrmSyncResult(
    UserContactCrmSyncFollowUp     FollowUp,
    string?                        Alert);
