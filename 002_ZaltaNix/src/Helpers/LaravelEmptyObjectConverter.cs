using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZaltaNix.Helpers;

/// <summary>
/// Laravel serializes an EMPTY relation or JSON column as <c>[]</c> instead of <c>{}</c>.
/// Apply to DTO properties that are object-shaped: an array in that position is consumed
/// and replaced with an empty instance instead of failing the parse.
/// </summary>
/// <remarks>
/// An object is deserialized normally; <c>null</c> and any other token become an empty
/// instance, the token being consumed first.
/// </remarks>
public sealed class LaravelEmptyObjectConverter<T> : JsonConverter<T>
    where T : class, new()
{
    /// <summary>
    /// Without this the serializer would put null into the property and never call Read for JSON
    /// null.
    /// </summary>
    public override bool HandleNull => true;

    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType switch
        {
            // The empty-object encoding `[]`: consume it and use an empty instance.
            JsonTokenType.StartArray => ConsumeCurrentValue(ref reader),
            JsonTokenType.StartObject => JsonSerializer.Deserialize<T>(ref reader, options) ?? new T(),
            JsonTokenType.Null    => new T(),
            // Any other token: consume and convert to the empty instance so a type drift
            // does not hard-fail this slot.
            _                         => ConsumeCurrentValue(ref reader),
        };
    }

    /// <summary>
    /// Advances the reader past a nested object or array so the outer document parse
    /// continues cleanly, then returns the empty instance. No-op for scalars.
    /// </summary>
    /// <remarks>Delegates to <see cref="JsonUtf8ReaderConsume"/>.</remarks>
    private static T ConsumeCurrentValue(ref Utf8JsonReader reader)
    {
        JsonUtf8ReaderConsume.CurrentValue(ref reader);
        return new T();
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        // Null is written as null; anything else is serialized as-is.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        JsonSerializer.Serialize(writer, value, options);
    }
}
