/*
 * Holds user-facing messages and progress text for Contact Scanner lists, plus readers that get a
 * ScannedContactResponse or its error message from stored JSON and split a display name.
 * Deserialization tries the source-generated ZaltaNixJsonContext first and the case-insensitive
 * options second. TryGetErrorMessage prefers the entity's ErrorMessage over the archived JSON.
 */
using System.Text;
using System.Text.Json;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;
using ZaltaNix.Serialization;

namespace ZaltaNix.Helpers;

/// <summary>Shared copy and small pure readers used by Contact Scanner WPF lists.</summary>
public static class ContactScannerUiText
{
    public const string UnavailableForTeam =
        "Contact Scanner is not available for your team right now.";

    public static readonly JsonSerializerOptions CaseInsensitiveJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public const string UploadFailed =
        "Upload failed. Please check your connection and try again.";

    public const string RepeatedConnectionErrors =
        "Repeated connection errors while identifying this person. Please check your network and try again.";

    public const string StatusCheckFailed = "Failed to check identification status. Please try again.";

    public const string IdentificationTimeout =
        "Identification is taking longer than expected. Please try again.";

    public const string IdentificationFailed = "Identification failed. Please try again.";

    /// <summary>
    /// Status values are matched with exact case; a null or unknown status shows the in-progress
    /// text rather than a failure.
    /// </summary>
    public static string FormatProgress(string? status) => status switch
    {
        "uploading" => "Uploading…",
        "processing" or "queued" or "retry" => "Reading text and identifying person…",
        "success" => "Complete",
        "failure" => "Failed",
        _ => "Reading text and identifying person…",
    };

    public static string FormatProgressShort(string? status) => status switch
    {
        "uploading" => "Uploading…",
        "processing" or "queued" or "retry" => "Reading text…",
        "success" => "Complete",
        "failure" => "Failed",
        _ => "Reading text…",
    };

    public static ScannedContactResponse? TryDeserializeResponse(string? json)
    {
        // "{}" is treated as no response, the same as blank input.
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return null;

        try
        {
            // The fallback runs only when the first pass yields null, for example a JSON null. If
            // the first pass throws, the catch returns null without trying the second.
            return JsonSerializer.Deserialize(json, ZaltaNixJsonContext.Default.ScannedContactResponse)
                ?? JsonSerializer.Deserialize<ScannedContactResponse>(json, CaseInsensitiveJsonOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Splits at the first space: "Mary Ann Smith" gives "Mary" and "Ann Smith", and "Cher" gives
    /// "Cher" with a null last name.
    /// </summary>
    public static void SplitDisplayName(string? displayName, out string? first, out string? last)
    {
        var name = displayName?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            first = null;
            last = null;
            return;
        }

        var split = name.IndexOf(' ');
        if (split < 0)
        {
            first = name;
            last = null;
            return;
        }

        first = name[..split];
        // Trimming collapses extra spaces after the split, so "Ana  Ruiz" gives "Ruiz".
        var rest = name[(split + 1)..].Trim();
        last = string.IsNullOrEmpty(rest) ? null : rest;
    }

    public static string? NormalizeErrorMessage(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    public static string? TryGetErrorMessage(ScannedContactEntity entity)
        => NormalizeErrorMessage(entity.ErrorMessage) ?? TryReadErrorMessage(entity.ResponseJson);

    /// <summary>Reads <c>error_message</c> from archived <see cref="ScannedContactEntity.ResponseJson"/>.</summary>
    public static string? TryReadErrorMessage(string? json)
    {
        if (string.IsNullOrWhiteSpace(json) || json == "{}")
            return null;

        try
        {
            // Only top-level properties are scanned; nested values are skipped whole.
            var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json));
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                return null;

            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                if (reader.TokenType != JsonTokenType.PropertyName)
                    continue;

                // The property name must be checked before Read moves the reader off it; the match
                // compares raw UTF-8 bytes and is case-sensitive.
                var isError = reader.ValueTextEquals("error_message"u8);
                if (!reader.Read())
                    return null;

                if (!isError)
                {
                    JsonUtf8ReaderConsume.CurrentValue(ref reader);
                    continue;
                }

                // An error_message that is not a string ends the scan with null.
                if (reader.TokenType != JsonTokenType.String)
                    return null;

                var value = reader.GetString();
                // The first error_message found is returned, and the rest of the document is not
                // read.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
        }
        catch (JsonException)
        {
            // Malformed JSON gives null, the same as a missing message.
            return null;
        }

        return null;
    }

}
