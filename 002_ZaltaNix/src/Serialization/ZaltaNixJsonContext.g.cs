#pragma warning disable CS0618 // Type or member is obsolete. This is required to maintain v7 compat as we still populate those APIs in JsonSerializerContext.
namespace ZaltaNix.Serialization
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "11.0.15.3018")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.JsonSerializerDefaults.General, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, PropertyNameCaseInsensitive = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZaltaNix.Models.LocalStoragePrefetchEntry))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZaltaNix.Models.Responses.ScannedContactResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<string>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<int>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.Dictionary<string, global::System.String>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>))]
    internal partial class ZaltaNixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? _Boolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>? _Double;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>? _NullableDouble;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>? _QuickShareQrRecentSearch;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.LocalStoragePrefetchEntry>? _LocalStoragePrefetchEntry;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ContactScannerApolloMatch>? _ContactScannerApolloMatch;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>? _ContactScannerApolloPerson;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>? _ContactScannerFieldSuggestion;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ContactScannerOcrSignals>? _ContactScannerOcrSignals;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ScannedContactResponse>? _ScannedContactResponse;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ScannedContactUserRef>? _ScannedContactUserRef;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>? _ShareTemplateCustomTagOption;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse>? _SentEmailMessageResponse;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, double>>? _DictionaryStringDouble;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>>? _DictionaryStringContactScannerFieldSuggestion;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>? _DictionaryStringString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>>? _ListQuickShareQrRecentSearch;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>>? _ListLocalStoragePrefetchEntry;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>>? _ListContactScannerApolloPerson;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>>? _ListScannedContactResponse;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>>? _ListShareTemplateCustomTagOption;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<int>>? _ListInt32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<string>>? _ListString;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime>? _DateTime;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTime?>? _NullableDateTime;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>? _NullableDateTimeOffset;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement>? _JsonElement;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement?>? _NullableJsonElement;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>? _NullableInt32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;

        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags =
            global::System.Reflection.BindingFlags.Public |
            global::System.Reflection.BindingFlags.NonPublic |
            global::System.Reflection.BindingFlags.Instance;

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_Id")]
        private static extern void __set_QuickShareQrRecentSearch_Id(global::ZaltaNix.Helpers.QuickShareQrRecentSearch obj, int value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_Query")]
        private static extern void __set_QuickShareQrRecentSearch_Query(global::ZaltaNix.Helpers.QuickShareQrRecentSearch obj, string? value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_ContactName")]
        private static extern void __set_QuickShareQrRecentSearch_ContactName(global::ZaltaNix.Helpers.QuickShareQrRecentSearch obj, string? value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_ContactEmail")]
        private static extern void __set_QuickShareQrRecentSearch_ContactEmail(global::ZaltaNix.Helpers.QuickShareQrRecentSearch obj, string? value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_Timestamp")]
        private static extern void __set_QuickShareQrRecentSearch_Timestamp(global::ZaltaNix.Helpers.QuickShareQrRecentSearch obj, global::System.DateTimeOffset value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_Key")]
        private static extern void __set_LocalStoragePrefetchEntry_Key(global::ZaltaNix.Models.LocalStoragePrefetchEntry obj, string value);

        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = "set_Value")]
        private static extern void __set_LocalStoragePrefetchEntry_Value(global::ZaltaNix.Models.LocalStoragePrefetchEntry obj, string value);

        /// <remarks>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
        {
            get => _Boolean ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <remarks>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Double
        {
            get => _Double ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Create_Double(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>? jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <remarks>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> NullableDouble
        {
            get => _NullableDouble ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>)Options.GetTypeInfo(typeof(double?));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> Create_NullableDouble(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>? jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<double?>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter<double?> converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<double>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <remarks>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch> QuickShareQrRecentSearch
        {
            get => _QuickShareQrRecentSearch ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>)Options.GetTypeInfo(typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch> Create_QuickShareQrRecentSearch(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>? jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>(options, out jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>
                {
                    ObjectCreator = static () => new global::ZaltaNix.Helpers.QuickShareQrRecentSearch(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => QuickShareQrRecentSearchPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetConstructor(InstanceMemberBindingFlags, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = QuickShareQrRecentSearchSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] QuickShareQrRecentSearchPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = static obj => ((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj).Id,
                Setter = static (obj, value) => __set_QuickShareQrRecentSearch_Id((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("Id", InstanceMemberBindingFlags, null, typeof(int), global::System.Type.EmptyTypes, null)
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = static obj => ((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj).Query,
                Setter = static (obj, value) => __set_QuickShareQrRecentSearch_Query((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj, value!),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Query",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("Query", InstanceMemberBindingFlags, null, typeof(string), global::System.Type.EmptyTypes, null)
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = static obj => ((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj).ContactName,
                Setter = static (obj, value) => __set_QuickShareQrRecentSearch_ContactName((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj, value!),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ContactName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("ContactName", InstanceMemberBindingFlags, null, typeof(string), global::System.Type.EmptyTypes, null)
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = static obj => ((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj).ContactEmail,
                Setter = static (obj, value) => __set_QuickShareQrRecentSearch_ContactEmail((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj, value!),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ContactEmail",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("ContactEmail", InstanceMemberBindingFlags, null, typeof(string), global::System.Type.EmptyTypes, null)
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = static obj => ((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj).Timestamp,
                Setter = static (obj, value) => __set_QuickShareQrRecentSearch_Timestamp((global::ZaltaNix.Helpers.QuickShareQrRecentSearch)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Timestamp",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("Timestamp", InstanceMemberBindingFlags, null, typeof(global::System.DateTimeOffset), global::System.Type.EmptyTypes, null)
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DisplayText",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("DisplayText", InstanceMemberBindingFlags, null, typeof(string), global::System.Type.EmptyTypes, null)
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info5);
            properties[5].IsGetNullable = false;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Subtitle",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ZaltaNix.Helpers.QuickShareQrRecentSearch).GetProperty("Subtitle", InstanceMemberBindingFlags, null, typeof(string), global::System.Type.EmptyTypes, null)
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info6);

            return properties;
        }

        private void QuickShareQrRecentSearchSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZaltaNix.Helpers.QuickShareQrRecentSearch? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_id, value.Id);
            var valueQuery = value.Query;
            if (valueQuery != null)
            {
                writer.WriteString(PropName_query, valueQuery);
            }
            var valueContactName = value.ContactName;
            if (valueContactName != null)
            {
                writer.WriteString(PropName_contactName, valueContactName);
            }
            var valueContactEmail = value.ContactEmail;
            if (valueContactEmail != null)
            {
                writer.WriteString(PropName_contactEmail, valueContactEmail);
            }
            writer.WriteString(PropName_timestamp, value.Timestamp);
            writer.WriteEndObject();
        }

        /// <remarks>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.LocalStoragePrefetchEntry> LocalStoragePrefetchEntry
        {
            get => _LocalStoragePrefetchEntry ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZaltaNix.Models.LocalStoragePrefetchEntry>)Options.GetTypeInfo(typeof(global::ZaltaNix.Models.LocalStoragePrefetchEntry));
        }
    }
}
#pragma warning restore CS0618
