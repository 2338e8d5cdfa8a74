/*
 * One key and an optional value, serialized under the lowercase JSON names "key" and "value".
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models;

public sealed class LocalStoragePrefetchEntry
{
    [JsonPropertyName("key")]
    public required string Key { get; init; }

    [JsonPropertyName("value")]
    public string? Value { get; init; }
}
