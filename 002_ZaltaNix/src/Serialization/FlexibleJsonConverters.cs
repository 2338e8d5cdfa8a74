using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Helpers;

/// <summary>
/// Reads an int sent as a number or as a numeric string ("42", "42.0"); null, blanks and any other
/// shape read as 0, the value being consumed first.
/// </summary>
public sealed class FlexibleIntConverter : JsonConverter<int>
{
    public override bool HandleNull => true;

    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => FlexibleJsonNumbers.ReadDouble(ref reader) is { } d ? (int)d : 0;

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value);
}

/// <summary>
/// As <see cref="FlexibleIntConverter"/>, but null, blanks and unreadable shapes stay null.
/// </summary>
public sealed class FlexibleNullableIntConverter : JsonConverter<int?>
{
    public override bool HandleNull => true;

    public override int? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => FlexibleJsonNumbers.ReadDouble(ref reader) is { } d ? (int)d : null;

    public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
    {
        if (value is { } v) writer.WriteNumberValue(v);
        else writer.WriteNullValue();
    }
}

/// <summary>
/// Reads a double sent as a number or as a numeric string; anything else reads as 0.
/// </summary>
public sealed class FlexibleDoubleConverter : JsonConverter<double>
{
    public override bool HandleNull => true;

    public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => FlexibleJsonNumbers.ReadDouble(ref reader) ?? 0;

    public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value);
}

/// <summary>
/// Reads a double? sent as a number or as a numeric string; anything else stays null.
/// </summary>
public sealed class FlexibleNullableDoubleConverter : JsonConverter<double?>
{
    public override bool HandleNull => true;

    public override double? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => FlexibleJsonNumbers.ReadDouble(ref reader);

    public override void Write(Utf8JsonWriter writer, double? value, JsonSerializerOptions options)
    {
        if (value is { } v) writer.WriteNumberValue(v);
        else writer.WriteNullValue();
    }
}

/// <summary>
/// Reads a DateTime? from an ISO-8601 string (an offset or "Z" is kept and converted to UTC) or
/// from a Unix time in seconds; blanks, unparsable strings and other shapes stay null.
/// </summary>
public sealed class FlexibleNullableDateTimeConverter : JsonConverter<DateTime?>
{
    public override bool HandleNull => true;

    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                var text = reader.GetString();
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
                    return parsed.Kind == DateTimeKind.Unspecified ? parsed : parsed.ToUniversalTime();
                return null;
            case JsonTokenType.Number:
                return reader.TryGetInt64(out var seconds)
                    ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime
                    : null;
            default:
                JsonUtf8ReaderConsume.CurrentValue(ref reader);
                return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        if (value is { } v) writer.WriteStringValue(v);
        else writer.WriteNullValue();
    }
}

/// <summary>
/// Reads a string map from a JSON object whose values may be strings, numbers or booleans (kept as
/// their JSON text); null values and nested objects or arrays are left out. Any other shape, such
/// as Laravel's <c>[]</c> for an empty map, reads as an empty map.
/// </summary>
public sealed class FlexibleStringDictionaryConverter : JsonConverter<Dictionary<string, string>>
{
    public override Dictionary<string, string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var result = new Dictionary<string, string>();
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            JsonUtf8ReaderConsume.CurrentValue(ref reader);
            return result;
        }

        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
        {
            var key = reader.GetString() ?? string.Empty;
            reader.Read();
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    result[key] = reader.GetString() ?? string.Empty;
                    break;
                case JsonTokenType.Number:
                case JsonTokenType.True:
                case JsonTokenType.False:
                    using (var doc = JsonDocument.ParseValue(ref reader))
                        result[key] = doc.RootElement.GetRawText();
                    break;
                default:
                    JsonUtf8ReaderConsume.CurrentValue(ref reader);
                    break;
            }
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, Dictionary<string, string> value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        foreach (var (key, text) in value)
            writer.WriteString(key, text);
        writer.WriteEndObject();
    }
}

/// <summary>
/// Reads a number map from a JSON object whose values may be numbers or numeric strings; other
/// values are left out, and any shape other than an object reads as an empty map.
/// </summary>
public sealed class FlexibleDoubleDictionaryConverter : JsonConverter<Dictionary<string, double>>
{
    public override Dictionary<string, double> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var result = new Dictionary<string, double>();
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            JsonUtf8ReaderConsume.CurrentValue(ref reader);
            return result;
        }

        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
        {
            var key = reader.GetString() ?? string.Empty;
            reader.Read();
            if (FlexibleJsonNumbers.ReadDouble(ref reader) is { } number)
                result[key] = number;
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, Dictionary<string, double> value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        foreach (var (key, number) in value)
            writer.WriteNumber(key, number);
        writer.WriteEndObject();
    }
}

/// <summary>
/// Keeps a JSON value as raw JSON text: a string is taken as is (the backend already sends
/// JSON-encoded text), while an array or object is stored as its JSON text. Numbers and booleans
/// keep their JSON text too.
/// </summary>
public sealed class FlexibleRawJsonStringConverter : JsonConverter<string?>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
            return reader.GetString();

        using var doc = JsonDocument.ParseValue(ref reader);
        return doc.RootElement.GetRawText();
    }

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
    {
        if (value is null) writer.WriteNullValue();
        else writer.WriteStringValue(value);
    }
}

/// <summary>Number reading shared by the flexible converters.</summary>
internal static class FlexibleJsonNumbers
{
    /// <summary>
    /// A number, or a string holding an invariant-culture number, gives its value; null, blank or
    /// non-numeric strings and any other token give null, the token being consumed.
    /// </summary>
    public static double? ReadDouble(ref Utf8JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Number:
                return reader.GetDouble();
            case JsonTokenType.String:
                var text = reader.GetString();
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                    ? parsed
                    : null;
            default:
                JsonUtf8ReaderConsume.CurrentValue(ref reader);
                return null;
        }
    }
}
