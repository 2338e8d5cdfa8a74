/*
 * Holds matched contacts plus a total match count and an emailable match count; Empty has no
 * contacts and both counts at zero.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models;

public sealed class UserContactQueryResult
{
    public static UserContactQueryResult Empty { get; } = new();

    public IReadOnlyList<UserContactEntity> Contacts { get; init; } = Array.Empty<UserContactEntity>();
    public int MatchCount { get; init; }
    public int EmailableMatchCount { get; init; }
}
