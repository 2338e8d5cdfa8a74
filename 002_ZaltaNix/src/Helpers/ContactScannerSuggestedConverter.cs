/*
 * System.Text.Json converter for the suggested map of field name to ContactScannerFieldSuggestion.
 * On read it always returns a dictionary whose keys ignore case: empty for null or non-object
 * input, and otherwise holding only entries whose value is an object with a non-blank Source.
 * Other values are skipped whole, so the reader stays in step. On write it always emits a JSON
 * object, which is empty when the dictionary is null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>Reads <c>suggested</c> per field; tolerates API/cache payloads that send <c>null</c> instead of an object.</summary>
public sealed class ContactScannerSuggestedConverter
    : JsonConverter<Dictionary<string, ContactScannerFieldSuggestion>>
{
    /// <summary>
    /// Without this, a JSON null would bypass Read and leave the property null; with it, null
    /// becomes an empty dictionary.
    /// </summary>
    public override bool HandleNull => true;

    public override Dictionary<string, ContactScannerFieldSuggestion> Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var result = new Dictionary<string, ContactScannerFieldSuggestion>(StringComparer.OrdinalIgnoreCase);
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return result;
            case JsonTokenType.StartObject:
                // The loop stops on the object's own EndObject, which is where a converter must
                // leave the reader.
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                {
                    if (reader.TokenType != JsonTokenType.PropertyName)
                        continue;

                    var key = reader.GetString() ?? string.Empty;
                    if (!reader.Read())
                        break;

                    // A value that is not an object, such as a string or an array, is consumed
                    // whole so the next Read lands on the next property name.
                    if (reader.TokenType != JsonTokenType.StartObject)
                    {
                        JsonUtf8ReaderConsume.CurrentValue(ref reader);
                        continue;
                    }

                    // Deserialize consumes the nested object up to its EndObject, so the loop's
                    // next Read moves to the following property.
                    var suggestion = JsonSerializer.Deserialize<ContactScannerFieldSuggestion>(ref reader, options);
                    // Entries without a source are dropped, and a later key that differs only in
                    // case replaces an earlier one.
                    if (suggestion != null && !string.IsNullOrWhiteSpace(suggestion.Source))
                        result[key] = suggestion;
                }

                return result;
            default:
                // A top-level array or scalar is skipped whole and read as an empty map.
                JsonUtf8ReaderConsume.CurrentValue(ref reader);
                return result;
        }
    }

    public override void Write(
        Utf8JsonWriter writer,
        Dictionary<string, ContactScannerFieldSuggestion> value,
        JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteStartObject();
            writer.WriteEndObject();
            return;
        }

        writer.WriteStartObject();
        foreach (var kvp in value)
        {
            writer.WritePropertyName(kvp.Key);
            JsonSerializer.Serialize(writer, kvp.Value, options);
        }

        writer.WriteEndObject();
    }
}
