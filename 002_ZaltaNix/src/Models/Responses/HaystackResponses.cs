/*
 * Models the Haystack question history and the sources each answer cites, and supplies a converter
 * for the list. The converter reads the whole value into a JsonDocument and unwraps a data
 * envelope when one is found. It then deserializes each array item with the caller's options.
 * Writing always produces a bare array, so wrapped input does not keep its shape on the way out.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Responses;

/// <summary>A Haystack question with its answer, rating and the sources behind it.</summary>
public sealed class HaystackResponse
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("question")]
    public string Question { get; set; } = string.Empty;

    [JsonPropertyName("answer")]
    public string? Answer { get; set; }

    [JsonPropertyName("answer_markdown")]
    public string? AnswerMarkdown { get; set; }

    [JsonPropertyName("answer_found")]
    public bool AnswerFound { get; set; }

    [JsonPropertyName("confidence")]
    public string? Confidence { get; set; }

    [JsonPropertyName("rating")]
    public int? Rating { get; set; }

    [JsonPropertyName("user_name")]
    public string? UserName { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// A missing "sources" member keeps this empty list, but an explicit JSON null replaces it with
    /// null.
    /// </summary>
    [JsonPropertyName("sources")]
    public List<HaystackSourceResponse> Sources { get; set; } = new();
}

/// <summary>A presentation (page or video span) an answer was drawn from.</summary>
public sealed class HaystackSourceResponse
{
    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }

    [JsonPropertyName("presentation_name")]
    public string? PresentationName { get; set; }

    [JsonPropertyName("presentation_type")]
    public string? PresentationType { get; set; }

    [JsonPropertyName("page_number")]
    public int? PageNumber { get; set; }

    [JsonPropertyName("relevance")]
    public string? Relevance { get; set; }

    /// <summary>In seconds.</summary>
    [JsonPropertyName("video_duration")]
    public double? VideoDuration { get; set; }

    [JsonPropertyName("speaker_count")]
    public int? SpeakerCount { get; set; }

    [JsonPropertyName("transcript_format")]
    public string? TranscriptFormat { get; set; }

    [JsonPropertyName("confidence")]
    public double? Confidence { get; set; }
}

/// <summary>
/// Reads the Haystack history sent as a bare array or wrapped in <c>{"data": [...]}</c>; any other
/// shape reads as an empty list.
/// </summary>
public sealed class HaystackResponseListJsonConverter : JsonConverter<List<HaystackResponse>>
{
    public override List<HaystackResponse> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes the whole value and leaves the reader past it, as a converter must.
        // The document is disposed when the method ends, after every item has been deserialized.
        using var doc = JsonDocument.ParseValue(ref reader);
        var element = doc.RootElement;
        if (element.ValueKind == JsonValueKind.Object && JsonDataEnvelope.TryGetData(element, out var data))
            element = data;

        var result = new List<HaystackResponse>();
        // Null, a string, a number, or an object with no usable data member all give an empty list
        // rather than an error, so {"error":"x"} reads as no history.
        if (element.ValueKind != JsonValueKind.Array)
            return result;

        foreach (var item in element.EnumerateArray())
        {
            // A null item is skipped, but an item that is not an object, such as a number, throws.
            // The options include this converter, but it handles only the list type, so items
            // never recurse into it.
            if (item.Deserialize<HaystackResponse>(options) is { } response)
                result.Add(response);
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, List<HaystackResponse> value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var response in value)
            JsonSerializer.Serialize(writer, response, options);
        writer.WriteEndArray();
    }
}
