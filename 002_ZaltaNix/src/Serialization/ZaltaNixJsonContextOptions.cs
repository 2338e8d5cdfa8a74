using System.Text.Json.Serialization;
using ZaltaNix.Models.SentEmails;

namespace ZaltaNix.Serialization;

/// <summary>
/// Source-generated JSON metadata for the local caches (settings values, scanned-contact responses,
/// share-template tag options). The System.Text.Json source generator writes the body; the
/// committed ZaltaNixJsonContext*.cs slices are its older output and stay out of the build.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(List<ZaltaNix.Models.LocalStoragePrefetchEntry>))]
[JsonSerializable(typeof(ZaltaNix.Models.LocalStoragePrefetchEntry))]
[JsonSerializable(typeof(ZaltaNix.Models.Responses.ScannedContactResponse))]
[JsonSerializable(typeof(List<ZaltaNix.Models.Responses.ScannedContactResponse>))]
[JsonSerializable(typeof(List<string>))]
[JsonSerializable(typeof(ZaltaNix.Helpers.QuickShareQrRecentSearch))]
[JsonSerializable(typeof(List<ZaltaNix.Helpers.QuickShareQrRecentSearch>))]
[JsonSerializable(typeof(List<int>))]
[JsonSerializable(typeof(SentEmailMessageResponse))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(List<ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>))]
internal partial class ZaltaNixJsonContext : JsonSerializerContext
{
}
