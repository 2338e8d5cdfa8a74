using System.Text.Json;

namespace ZaltaNix.Helpers;

/// <summary>
/// Advances a <see cref="Utf8JsonReader"/> past the current token, including any nested
/// object or array it opens, so the outer parse can continue cleanly.
/// </summary>
/// <remarks>
/// Used by <see cref="LaravelEmptyObjectConverter{T}"/>; kept separate so the consume
/// algorithm is unit-testable without constructing a converter instance.
/// </remarks>
internal static class JsonUtf8ReaderConsume
{
    public static void CurrentValue(ref Utf8JsonReader reader)
    {
        // A scalar is a single token that is already read, so nothing more needs consuming.
        if (reader.TokenType is not (JsonTokenType.StartObject or JsonTokenType.StartArray))
        {
            return;
        }

        int depth = reader.CurrentDepth;
        // Stops on the matching End token, whose depth equals the start token's; the reader then
        // sits on that token as a converter requires.
        while (reader.Read() && reader.CurrentDepth > depth)
        {
            // Drain the nested object or array.
        }
    }
}
