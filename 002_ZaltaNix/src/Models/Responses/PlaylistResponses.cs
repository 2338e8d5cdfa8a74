/*
 * Reads playlist JSON that arrives either bare or inside a {"data": ...} envelope. The
 * single-playlist converter unwraps the envelope, then deserializes the object with a cached copy
 * of the options that lacks this converter, so the inner read does not come back into Read. The
 * list converter unwraps the same way and deserializes each array item with the caller's own
 * options. JsonDataEnvelope is the envelope lookup both converters share.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>A playlist with its presentations in play order.</summary>
public sealed class PlaylistResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = string.Empty;

    [JsonPropertyName("team_id")]
    public int TeamId { get; set; }

    [JsonPropertyName("user_id")]
    public int? UserId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("is_personal")]
    public bool IsPersonal { get; set; }

    [JsonPropertyName("release_at")]
    public DateTime? ReleaseAt { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }

    [JsonPropertyName("presentations")]
    public List<PlaylistPresentationRef> Presentations { get; set; } = new();
}

/// <summary>A presentation in a playlist, by id.</summary>
public sealed class PlaylistPresentationRef
{
    [JsonPropertyName("id")]
    public int Id { get; set; }
}

/// <summary>
/// Reads a playlist sent bare or wrapped in a <c>{"data": {...}}</c> envelope; writes it bare.
/// </summary>
public sealed class PlaylistResponseJsonConverter : JsonConverter<PlaylistResponse>
{
    /// <summary>
    /// Holds one stripped copy per caller options instance, kept only as long as that instance
    /// lives, so the copy is not rebuilt on every read.
    /// </summary>
    private static readonly ConditionalWeakTable<JsonSerializerOptions, JsonSerializerOptions> InnerOptions = new();

    public override PlaylistResponse? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes the whole current value from the reader, and the document is
        // disposed only after the result has been built from it.
        using var doc = JsonDocument.ParseValue(ref reader);
        var element = doc.RootElement;
        // The envelope is unwrapped only when "data" holds an object. For {"data": null} or
        // {"data": [...]}, the outer object itself is then read as the playlist.
        if (element.ValueKind == JsonValueKind.Object
            && JsonDataEnvelope.TryGetData(element, out var data)
            && data.ValueKind == JsonValueKind.Object)
        {
            element = data;
        }

        // A root that is not an object, such as a bare array or a number, gives null instead of a
        // playlist.
        return element.ValueKind == JsonValueKind.Object
            ? element.Deserialize<PlaylistResponse>(Inner(options))
            : null;
    }

    public override void Write(Utf8JsonWriter writer, PlaylistResponse value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, Inner(options));

    /// <summary>The same options without this converter, so the object itself is read the default way.</summary>
    private static JsonSerializerOptions Inner(JsonSerializerOptions options) =>
        InnerOptions.GetValue(options, static o =>
        {
            var copy = new JsonSerializerOptions(o);
            // Walks backwards so that RemoveAt does not shift entries still to be checked, and
            // every instance of this converter is removed from the copy.
            for (var i = copy.Converters.Count - 1; i >= 0; i--)
            {
                if (copy.Converters[i] is PlaylistResponseJsonConverter)
                    copy.Converters.RemoveAt(i);
            }
            return copy;
        });

}

/// <summary>
/// Reads a playlist list sent as a bare array or wrapped in <c>{"data": [...]}</c>; any other shape
/// reads as an empty list.
/// </summary>
public sealed class PlaylistResponseListJsonConverter : JsonConverter<List<PlaylistResponse>>
{
    public override List<PlaylistResponse> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var element = doc.RootElement;
        // Any "data" value is taken here, but only an array goes on, so {"data": {...}} yields an
        // empty list.
        if (element.ValueKind == JsonValueKind.Object && JsonDataEnvelope.TryGetData(element, out var data))
            element = data;

        var result = new List<PlaylistResponse>();
        if (element.ValueKind != JsonValueKind.Array)
            return result;

        foreach (var item in element.EnumerateArray())
        {
            // Items use the caller's options, so if those options include
            // PlaylistResponseJsonConverter, each item can carry its own envelope. JSON null items
            // come back null and are dropped.
            if (item.Deserialize<PlaylistResponse>(options) is { } playlist)
                result.Add(playlist);
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, List<PlaylistResponse> value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var playlist in value)
            JsonSerializer.Serialize(writer, playlist, options);
        writer.WriteEndArray();
    }
}

/// <summary>Finds the "data" member (any letter case) of a <c>{"data": ...}</c> envelope.</summary>
internal static class JsonDataEnvelope
{
    public static bool TryGetData(JsonElement element, out JsonElement data)
    {
        // Works only on objects, because EnumerateObject throws for any other kind, and both
        // callers check ValueKind first. The first member named data in any letter case wins, so
        // {"Data":1,"data":2} gives 1.
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, "data", StringComparison.OrdinalIgnoreCase))
            {
                data = property.Value;
                return true;
            }
        }

        data = default;
        return false;
    }
}
