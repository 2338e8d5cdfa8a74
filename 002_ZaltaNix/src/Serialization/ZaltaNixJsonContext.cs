#pragma warning disable

namespace ZaltaNix.Serialization
{
    using ZaltaNix.Models.SentEmails;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "11.0.15.3018")]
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
    internal partial class ZaltaNixJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds one JsonPropertyInfo per serialized member of ContactScannerApolloPerson, each
        /// tied to the options instance passed in, so every entry uses that instance's converters
        /// and settings. The array order is the order members are written. Reading matches by name,
        /// so input key order does not matter. The serializer takes the returned array as the
        /// type's property list.
        /// </summary>
        private static JsonPropertyInfo[] ContactScannerApolloPersonPropInit(JsonSerializerOptions options)
        {
            // The length must equal the number of entries filled below. A larger array would leave
            // null slots, and a smaller one throws IndexOutOfRangeException at the first store
            // past the end. Adding a member means raising this count and adding a matching block.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[21];

            // Each block describes one string property. Getter and Setter cast the untyped
            // instance to ContactScannerApolloPerson and access the property directly, so any
            // other object type passed in fails with InvalidCastException. Converter null lets the
            // options choose the string converter, and IgnoreCondition null leaves the
            // context-wide WhenWritingNull rule in charge.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).ApolloPersonId,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).ApolloPersonId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ApolloPersonId",
                JsonPropertyName = "apollo_person_id",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("ApolloPersonId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            // Because JsonPropertyName is set, the naming policy is skipped: ApolloPersonId is
            // written as apollo_person_id, not the apolloPersonId the camelCase default would
            // give. Reads are case-insensitive, so APOLLO_PERSON_ID in input also binds to this
            // member.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Id and id differ only in case, so here the explicit name and the camelCase policy
            // agree. The explicit value keeps the key fixed even if the context's policy changes.
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Id,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            // No nullability flags follow this entry, so a null Id is accepted on read. Under
            // WhenWritingNull, the id key is simply left out on write.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // AttributeProviderFactory is a deferred lookup. It runs only if something asks for
            // the property's custom attributes, and then searches public and non-public instance
            // members for a non-indexed Name of type string. Renaming the property without
            // updating this string makes GetProperty return null.
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Name,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            // CreatePropertyInfo combines the values with the options to produce the runtime
            // property object. The two flags below are applied to that object before the array is
            // returned.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            // IsGetNullable false marks the getter as not returning null. The serializer enforces
            // this only when the options enable RespectNullableAnnotations; without that setting,
            // a null Name is treated like any other null.
            properties[2].IsGetNullable = false;
            // IsSetNullable false is the read-side counterpart: when annotations are respected, a
            // JSON null for name is refused rather than assigned. A missing name key is a separate
            // case and leaves whatever value the new instance already holds.
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).FirstName,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).FirstName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FirstName",
                JsonPropertyName = "first_name",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("FirstName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            // Under the camelCase policy this would be firstName. The explicit first_name wins on
            // write, and on read only first_name, in any casing, binds here, so an input key
            // firstName is not mapped to this member.
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // LastName follows the first_name pattern and, like it, carries both non-null flags.
            // Id and ApolloPersonId above do not.
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).LastName,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).LastName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastName",
                JsonPropertyName = "last_name",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("LastName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            // title coincides with its camelCase form, as id and name do. The entry still fixes it
            // explicitly.
            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Title,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Title = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Title",
                JsonPropertyName = "title",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Title", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            // email is non-null on both sides once annotations are respected. The value is taken
            // as an opaque string, and nothing in this entry checks its format.
            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Email,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Email = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Email",
                JsonPropertyName = "email",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Email", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            // email_status splits at the word boundary with an underscore, which the camelCase
            // policy never does; the policy would give emailStatus.
            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).EmailStatus,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).EmailStatus = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EmailStatus",
                JsonPropertyName = "email_status",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("EmailStatus", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            // NumberHandling is null and the string converter accepts only JSON strings and null,
            // so a bare JSON number for phone fails to read. A quoted value keeps leading zeros or
            // a plus sign through a round trip.
            var info8 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Phone,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Phone = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Phone",
                JsonPropertyName = "phone",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Phone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<string>(options, info8);
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;

            // The explicit linkedin_url replaces the policy form linkedinUrl. As with every
            // explicit name here, input using only the camelCase spelling leaves this member
            // unset.
            var info9 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).LinkedinUrl,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).LinkedinUrl = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LinkedinUrl",
                JsonPropertyName = "linkedin_url",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("LinkedinUrl", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo<string>(options, info9);
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            // company_name and organization_name (next) are, with id and apollo_person_id, the
            // entries that get no flags after creation. They keep the default that allows null, so
            // null passes on read and write even when annotations are respected.
            var info10 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).CompanyName,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).CompanyName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CompanyName",
                JsonPropertyName = "company_name",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("CompanyName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo<string>(options, info10);

            // organization_name is a separate stored field from company_name. Both are read and
            // written independently, and nothing in this method links them.
            var info11 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).OrganizationName,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).OrganizationName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OrganizationName",
                JsonPropertyName = "organization_name",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("OrganizationName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo<string>(options, info11);

            // The address group, city through formatted_address, all use the non-null pattern.
            // city, state and country have names equal to their camelCase forms.
            var info12 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).City,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).City = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "City",
                JsonPropertyName = "city",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("City", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[12] = JsonMetadataServices.CreatePropertyInfo<string>(options, info12);
            properties[12].IsGetNullable = false;
            properties[12].IsSetNullable = false;

            var info13 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).State,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).State = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = "state",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("State", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[13] = JsonMetadataServices.CreatePropertyInfo<string>(options, info13);
            properties[13].IsGetNullable = false;
            properties[13].IsSetNullable = false;

            var info14 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Country,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).Country = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Country",
                JsonPropertyName = "country",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("Country", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[14] = JsonMetadataServices.CreatePropertyInfo<string>(options, info14);
            properties[14].IsGetNullable = false;
            properties[14].IsSetNullable = false;

            // street_address and postal_code would become streetAddress and postalCode under the
            // policy. The explicit snake_case names are what input must use for them to bind.
            var info15 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).StreetAddress,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).StreetAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StreetAddress",
                JsonPropertyName = "street_address",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("StreetAddress", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[15] = JsonMetadataServices.CreatePropertyInfo<string>(options, info15);
            properties[15].IsGetNullable = false;
            properties[15].IsSetNullable = false;

            var info16 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).PostalCode,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).PostalCode = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PostalCode",
                JsonPropertyName = "postal_code",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("PostalCode", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[16] = JsonMetadataServices.CreatePropertyInfo<string>(options, info16);
            properties[16].IsGetNullable = false;
            properties[16].IsSetNullable = false;

            // formatted_address is read and written as its own field. Nothing in this method
            // derives it from the other address parts.
            var info17 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).FormattedAddress,
                Setter = static (obj, value) => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).FormattedAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FormattedAddress",
                JsonPropertyName = "formatted_address",
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("FormattedAddress", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[17] = JsonMetadataServices.CreatePropertyInfo<string>(options, info17);
            properties[17].IsGetNullable = false;
            properties[17].IsSetNullable = false;

            // Setter null marks a getter-only member: it is written, but input cannot assign it,
            // so a matching key in input is skipped. JsonPropertyName null hands naming to the
            // camelCase policy, so this member is written as resolvedApolloPersonId. These last
            // three entries are the only camelCase keys the type emits.
            var info18 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).ResolvedApolloPersonId,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResolvedApolloPersonId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("ResolvedApolloPersonId", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            // Only IsGetNullable is set, because there is no setter for a read-side flag to
            // describe.
            properties[18] = JsonMetadataServices.CreatePropertyInfo<string>(options, info18);
            properties[18].IsGetNullable = false;

            // The getter's result is written as resolvedCompanyName. Because company_name is
            // written too, output can carry both keys when both hold values.
            var info19 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).ResolvedCompanyName,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResolvedCompanyName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("ResolvedCompanyName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[19] = JsonMetadataServices.CreatePropertyInfo<string>(options, info19);
            properties[19].IsGetNullable = false;

            // DisplayName is written as displayName by the policy. Like the two entries before it,
            // it cannot be set from JSON.
            var info20 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson),
                Converter = null,
                Getter = static obj => ((ZaltaNix.Models.Responses.ContactScannerApolloPerson)obj).DisplayName,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DisplayName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(ZaltaNix.Models.Responses.ContactScannerApolloPerson).GetProperty("DisplayName", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), Type.EmptyTypes, null),
            };
            properties[20] = JsonMetadataServices.CreatePropertyInfo<string>(options, info20);
            // When annotations are respected, a null from this getter is refused on write, so the
            // getter has to yield a string for serialization to succeed.
            properties[20].IsGetNullable = false;

            // The array is returned as built, and its order sets output order: the stored members
            // first and the three getter-only ones last.
            return properties;
        }
    }
}
