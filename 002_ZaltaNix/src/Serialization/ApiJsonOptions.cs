/*
 * Builds the System.Text.Json options for API traffic. Property names are written in lowercase
 * snake_case and matched case-insensitively on read, null properties are left out when writing,
 * and a set of custom converters is registered.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Serialization;

public static class ApiJsonOptions
{
   /// <summary>
   /// Each call returns a new instance, so a caller may change its copy without affecting others.
   /// System.Text.Json checks Converters in list order and uses the first one whose CanConvert
   /// accepts the type.
   /// </summary>
   public static JsonSerializerOptions Create()
   {
      return new JsonSerializerOptions
      {
         PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
         PropertyNameCaseInsensitive = true,
         DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
         // Refit 17 serializes only through options that carry type metadata; the API DTOs have no
         // generated context, so they are described by reflection.
         TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
         Converters =
         {
            new FlexibleDoubleConverter(),
            new FlexibleNullableDoubleConverter(),
            new FlexibleNullableDateTimeConverter(),
            new FlexibleStringDictionaryConverter(),
            new FlexibleDoubleDictionaryConverter(),
            new ContactScannerSuggestedConverter(),
            new HaystackResponseListJsonConverter(),
            new PlaylistResponseJsonConverter(),
            new PlaylistResponseListJsonConverter()
         }
      };
   }
}
