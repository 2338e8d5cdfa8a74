/*
 * Turns an email response model and several string-keyed dictionaries and lists into JSON through
 * System.Text.Json metadata, with hand-written writers for the fast path. Each public metadata
 * property fetches its JsonTypeInfo from Options once and caches it in a backing field. The
 * Create_ methods build that metadata for an options instance: they use a converter registered on
 * the options if one exists, and otherwise describe the collection and point it at the local
 * serialize handler. The handlers write straight to a Utf8JsonWriter. Collection handlers visit
 * each entry and pass every element to that element type's handler, or, for scanned contacts, to
 * the serializer with that type's metadata.
 */
#nullable disable
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS8600
#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8603
#pragma warning disable CS8604
#pragma warning disable CS8618
#pragma warning disable CS8714
#pragma warning disable CS8765
#pragma warning disable CS8766
#pragma warning disable CS8767
#pragma warning disable CS9074
#pragma warning disable SYSLIB1223
namespace ZaltaNix.Serialization
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class ZaltaNixJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {

        /// <summary>
        /// Writes one sent-email message as a JSON object in a fixed member order, with no
        /// reflection. Value-type members (the id and the four flags) are always written. Every
        /// reference or nullable member is left out entirely when null, so a reader sees a missing
        /// key rather than a JSON null. For example, a message with Id 7, Subject "Hi", every other
        /// reference member null and all flags false becomes an object holding the number 7, the
        /// string "Hi" and four false booleans, and nothing else. The attribute asks the JIT to
        /// inline the method into its callers.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void SentEmailMessageResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse value)
        {
            // A null model becomes a bare JSON null, not an empty object, and the writer is left
            // ready for the next token.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Everything from here to WriteEndObject must stay balanced. An early return between
            // the start and end calls would leave the writer inside an unclosed object.
            writer.WriteStartObject();
            // Id is written unconditionally, so an unset id still shows up as its default number
            // 0.
            writer.WriteNumber(PropName_id, ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).Id);
            // Each string member is read once into a local, so the null check and the write use
            // the same value.
            var __value_subject = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).Subject;
            if (__value_subject != null)
            {
                writer.WriteString(PropName_subject, __value_subject);
            }

            // The value comes from StatusRaw but is written under the PropName_status key, so the
            // JSON key does not follow the property name.
            var __value_status = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).StatusRaw;
            if (__value_status != null)
            {
                writer.WriteString(PropName_status, __value_status);
            }

            // Nullable dates go through the serializer with the NullableDateTimeOffset metadata,
            // so their text format comes from whatever converter that metadata carries, not from a
            // direct writer call.
            global::System.DateTimeOffset? __value_createdAt = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).CreatedAt;
            if (__value_createdAt != null)
            {
                writer.WritePropertyName(PropName_created_at);
                // WritePropertyName has already written the key, so this call must write exactly
                // one value. Otherwise the object would be malformed.
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.DateTimeOffset>>(writer, __value_createdAt, NullableDateTimeOffset);
            }

            var __value_fromName = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).FromName;
            if (__value_fromName != null)
            {
                writer.WriteString(PropName_from_name, __value_fromName);
            }

            var __value_fromEmail = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).FromEmail;
            if (__value_fromEmail != null)
            {
                writer.WriteString(PropName_from_email, __value_fromEmail);
            }

            var __value_fromAddress = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).FromAddress;
            if (__value_fromAddress != null)
            {
                writer.WriteString(PropName_from_address, __value_fromAddress);
            }

            // The four flags have no null state and are always written, in this order, between the
            // sender strings and the delivery status message.
            writer.WriteBoolean(PropName_is_mailgun, ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).IsMailgun);
            writer.WriteBoolean(PropName_is_nylas, ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).IsNylas);
            writer.WriteBoolean(PropName_is_test, ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).IsTest);
            writer.WriteBoolean(PropName_is_scheduled_in_future, ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).IsScheduledInFuture);
            var __value_deliveryStatusMessage = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).DeliveryStatusMessage;
            if (__value_deliveryStatusMessage != null)
            {
                writer.WriteString(PropName_delivery_status_message, __value_deliveryStatusMessage);
            }

            // JsonElement members hold arbitrary JSON that was already parsed. The
            // NullableJsonElement metadata writes that element's content as it is, whether it is a
            // number, string, object or array.
            global::System.Text.Json.JsonElement? __value_deliveryStatusCode = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).DeliveryStatusCode;
            if (__value_deliveryStatusCode != null)
            {
                writer.WritePropertyName(PropName_delivery_status_code);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_deliveryStatusCode, NullableJsonElement);
            }

            global::System.Text.Json.JsonElement? __value_recipient = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).Recipient;
            if (__value_recipient != null)
            {
                writer.WritePropertyName(PropName_recipient);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_recipient, NullableJsonElement);
            }

            // Recipient and Recipients are separate members with separate keys, so an object
            // carrying both writes both.
            global::System.Text.Json.JsonElement? __value_recipients = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).Recipients;
            if (__value_recipients != null)
            {
                writer.WritePropertyName(PropName_recipients);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_recipients, NullableJsonElement);
            }

            // UserContact and UserContactSnake are written under two different keys, so the output
            // can carry both spellings when both are set.
            global::System.Text.Json.JsonElement? __value_userContact = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).UserContact;
            if (__value_userContact != null)
            {
                writer.WritePropertyName(PropName_userContact);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_userContact, NullableJsonElement);
            }

            global::System.Text.Json.JsonElement? __value_userContactSnake = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).UserContactSnake;
            if (__value_userContactSnake != null)
            {
                writer.WritePropertyName(PropName_user_contact);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_userContactSnake, NullableJsonElement);
            }

            global::System.Text.Json.JsonElement? __value_sender = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).Sender;
            if (__value_sender != null)
            {
                writer.WritePropertyName(PropName_sender);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Text.Json.JsonElement>>(writer, __value_sender, NullableJsonElement);
            }

            // The list, company and recipient strings that follow use the same skip-if-null rule
            // as the earlier strings.
            var __value_listTitle = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).ListTitle;
            if (__value_listTitle != null)
            {
                writer.WriteString(PropName_listTitle, __value_listTitle);
            }

            var __value_listSubtitle = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).ListSubtitle;
            if (__value_listSubtitle != null)
            {
                writer.WriteString(PropName_listSubtitle, __value_listSubtitle);
            }

            var __value_secondaryListEmail = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).SecondaryListEmail;
            if (__value_secondaryListEmail != null)
            {
                writer.WriteString(PropName_secondaryListEmail, __value_secondaryListEmail);
            }

            var __value_companyName = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).CompanyName;
            if (__value_companyName != null)
            {
                writer.WriteString(PropName_companyName, __value_companyName);
            }

            var __value_primaryRecipientEmail = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).PrimaryRecipientEmail;
            if (__value_primaryRecipientEmail != null)
            {
                writer.WriteString(PropName_primaryRecipientEmail, __value_primaryRecipientEmail);
            }

            // The nullable int is passed through the serializer with NullableInt32 metadata
            // instead of WriteNumber. That way the number handling of that metadata applies.
            int? __value_composeContactId = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).ComposeContactId;
            if (__value_composeContactId != null)
            {
                writer.WritePropertyName(PropName_composeContactId);
                global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable< global::System.Int32>>(writer, __value_composeContactId, NullableInt32);
            }

            // The display strings come last, after the nullable contact id, and are also left out
            // when null.
            var __value_statusDisplay = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).StatusDisplay;
            if (__value_statusDisplay != null)
            {
                writer.WriteString(PropName_statusDisplay, __value_statusDisplay);
            }

            var __value_createdDisplay = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).CreatedDisplay;
            if (__value_createdDisplay != null)
            {
                writer.WriteString(PropName_createdDisplay, __value_createdDisplay);
            }

            var __value_rowDateDisplay = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).RowDateDisplay;
            if (__value_rowDateDisplay != null)
            {
                writer.WriteString(PropName_rowDateDisplay, __value_rowDateDisplay);
            }

            var __value_displayTo = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).DisplayTo;
            if (__value_displayTo != null)
            {
                writer.WriteString(PropName_displayTo, __value_displayTo);
            }

            var __value_sentCaption = ((global::ZaltaNix.Models.SentEmails.SentEmailMessageResponse)value).SentCaption;
            if (__value_sentCaption != null)
            {
                writer.WriteString(PropName_sentCaption, __value_sentCaption);
            }

            // Closes the object opened at the top. Without it, the writer would reject later
            // writes at this depth.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.Dictionary{String, Double}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>> DictionaryStringDouble
        {
            // On first access, ??= asks Options for the metadata of this exact dictionary type,
            // casts it to the generic form and stores it. Later reads return the cached instance
            // without going back to Options.
            get => _DictionaryStringDouble ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>));
        }

        /// <summary>
        /// Builds dictionary metadata for string keys and double values, bound to the given
        /// options.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>> Create_DictionaryStringDouble(global::System.Text.Json.JsonSerializerOptions options)
        {

            // If the options carry a custom converter for this dictionary type, that converter's
            // metadata is used as is, and the collection description below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>> jsonTypeInfo))
            {
                // The collection description supplies a creator for deserialization and a writer
                // for the fast path. The polymorphism options are empty, so no type discriminators
                // are used.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>>
                {
                    // When reading JSON, the serializer gets a fresh empty dictionary from this
                    // creator and then adds each property to it.
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>(),
                    SerializeHandler = DictionaryStringDoubleSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                // CreateDictionaryInfo takes the collection type, the key type and the value type
                // in that order. The key and value types must match the dictionary's own type
                // arguments.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double>, global::System.String, global::System.Double>(
                    options,
                    objectInfo);
                // Default leaves number handling unset on this metadata, so the setting from the
                // options, if any, applies.
                jsonTypeInfo.NumberHandling = default;
            }

            // Both branches mark this context as the resolver that produced the metadata before it
            // is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a string-to-double dictionary as a flat JSON object, one numeric property per
        /// entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void DictionaryStringDoubleSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<global::System.String, global::System.Double> value)
        {
            // A null dictionary is written as JSON null. An empty dictionary falls through and
            // becomes an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Entries are written in the dictionary's enumeration order. Keys are written as they
            // are, with no naming policy applied.
            foreach (global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.Double> entry in value)
            {
                // Each double goes straight to the writer. For example, the entries a→1.5 and b→2
                // produce an object with the number 1.5 under "a" and 2 under "b". The writer
                // rejects NaN or infinity with an exception instead of writing a named literal.
                writer.WriteNumber(entry.Key, entry.Value);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.Dictionary{String, ContactScannerFieldSuggestion}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>> DictionaryStringContactScannerFieldSuggestion
        {
            // Lazily fetches and caches the metadata for a dictionary from string to field
            // suggestion, the same way as the double dictionary.
            get => _DictionaryStringContactScannerFieldSuggestion ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>));
        }

        /// <summary>
        /// Builds metadata for the field-suggestion dictionary. A converter registered on the
        /// options takes precedence over the local handler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>> Create_DictionaryStringContactScannerFieldSuggestion(global::System.Text.Json.JsonSerializerOptions options)
        {

            // The out variable is filled either by the converter lookup or by the collection
            // builder inside the block. Either way, it is set before the resolver is stamped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>(),
                    SerializeHandler = DictionaryStringContactScannerFieldSuggestionSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>, global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the field-suggestion dictionary as an object whose property values are themselves
        /// suggestion objects.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void DictionaryStringContactScannerFieldSuggestionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Each entry writes its key first and then its value. The pair must stay together, or
            // keys and values would fall out of step.
            writer.WriteStartObject();
            foreach (global::System.Collections.Generic.KeyValuePair<global::System.String, global::ZaltaNix.Models.Responses.ContactScannerFieldSuggestion> entry in value)
            {
                // The dictionary key becomes the JSON property name exactly as stored.
                writer.WritePropertyName(entry.Key);
                // The suggestion handler writes the value part only. It runs at the nesting depth
                // set by the property name written just before it.
                ContactScannerFieldSuggestionSerializeHandler(writer, entry.Value);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.Dictionary{String, String}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>> DictionaryStringString
        {
            // Lazily fetches and caches the metadata for a string-to-string dictionary from
            // Options.
            get => _DictionaryStringString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>));
        }

        /// <summary>
        /// Builds string-to-string dictionary metadata, with the same converter check and resolver
        /// stamping as the other dictionaries.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>> Create_DictionaryStringString(global::System.Text.Json.JsonSerializerOptions options)
        {

            // A converter for Dictionary<string, string> on the options replaces the local handler
            // completely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>(),
                    SerializeHandler = DictionaryStringStringSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>, global::System.String, global::System.String>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a string-to-string dictionary as a JSON object of string properties.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void DictionaryStringStringSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<global::System.String, global::System.String> value)
        {
            // A null dictionary yields JSON null, while an empty one yields an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            foreach (global::System.Collections.Generic.KeyValuePair<global::System.String, global::System.String> entry in value)
            {
                // WriteString writes a JSON null for an entry whose value is null, so such keys
                // are kept in the output rather than dropped.
                writer.WriteString(entry.Key, entry.Value);
            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.List{QuickShareQrRecentSearch}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>> ListQuickShareQrRecentSearch
        {
            // Lazily fetches and caches the metadata for a list of quick-share QR recent searches.
            get => _ListQuickShareQrRecentSearch ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>));
        }

        /// <summary>
        /// Builds list metadata for the recent-search list. CreateListInfo is used here instead of
        /// the dictionary builder, so the type reads and writes as a JSON array.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>> Create_ListQuickShareQrRecentSearch(global::System.Text.Json.JsonSerializerOptions options)
        {

            // A converter registered for this list type on the options takes precedence over the
            // array handler below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>(),
                    SerializeHandler = ListQuickShareQrRecentSearchSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch>, global::ZaltaNix.Helpers.QuickShareQrRecentSearch>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a list of recent searches as a JSON array, with one element handler call per
        /// item.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ListQuickShareQrRecentSearchSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::ZaltaNix.Helpers.QuickShareQrRecentSearch> value)
        {
            // A null list becomes JSON null, while an empty list becomes an empty array.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The array is opened before the loop and closed after it, so every element lands
            // inside the same array.
            writer.WriteStartArray();
            // The count is read once before the loop, and elements are fetched by index. For
            // example, a list of three items produces calls for indexes 0, 1 and 2, and then the
            // array is closed.
            global::System.Int32 count = value.Count;
            for (int i = 0; i < count; i++)
            {
                // Each element, including a null one, is handed to the element handler, which
                // decides how to write it.
                QuickShareQrRecentSearchSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.List{LocalStoragePrefetchEntry}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>> ListLocalStoragePrefetchEntry
        {
            // Lazily fetches and caches the metadata for a list of local-storage prefetch entries.
            get => _ListLocalStoragePrefetchEntry ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>));
        }

        /// <summary>
        /// Builds list metadata for prefetch entries. A custom converter on the options, if
        /// present, takes precedence.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>> Create_ListLocalStoragePrefetchEntry(global::System.Text.Json.JsonSerializerOptions options)
        {

            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>(),
                    SerializeHandler = ListLocalStoragePrefetchEntrySerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry>, global::ZaltaNix.Models.LocalStoragePrefetchEntry>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes prefetch entries as a JSON array in list order.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ListLocalStoragePrefetchEntrySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::ZaltaNix.Models.LocalStoragePrefetchEntry> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            global::System.Int32 count = value.Count;
            for (int i = 0; i < count; i++)
            {
                // The element handler writes one array element per index. The loop bound uses the
                // count captured before the loop.
                LocalStoragePrefetchEntrySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.List{ContactScannerApolloPerson}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>> ListContactScannerApolloPerson
        {
            // Lazily fetches and caches the metadata for the list of scanner person records.
            get => _ListContactScannerApolloPerson ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>));
        }

        /// <summary>
        /// Builds list metadata for scanner person records, binding the local array handler as the
        /// fast-path writer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>> Create_ListContactScannerApolloPerson(global::System.Text.Json.JsonSerializerOptions options)
        {

            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>(),
                    SerializeHandler = ListContactScannerApolloPersonSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>, global::ZaltaNix.Models.Responses.ContactScannerApolloPerson>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes the scanner person list as a JSON array, handing each record to its element
        /// handler.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ListContactScannerApolloPersonSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ContactScannerApolloPerson> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            global::System.Int32 count = value.Count;
            for (int i = 0; i < count; i++)
            {
                // Elements are written in index order from 0 up to one less than the captured
                // count.
                ContactScannerApolloPersonSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.List{ScannedContactResponse}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>> ListScannedContactResponse
        {
            // Lazily fetches and caches the metadata for a list of scanned contact responses.
            get => _ListScannedContactResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>));
        }

        /// <summary>
        /// Builds list metadata for scanned contacts, the same way as the other lists.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>> Create_ListScannedContactResponse(global::System.Text.Json.JsonSerializerOptions options)
        {

            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>(),
                    SerializeHandler = ListScannedContactResponseSerializeHandler,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory  = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse>, global::ZaltaNix.Models.Responses.ScannedContactResponse>(
                    options,
                    objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes scanned contacts as a JSON array. Unlike the other lists, each element goes
        /// through the serializer instead of a direct element handler.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void ListScannedContactResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ScannedContactResponse> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The array bracket is written once here, so an empty list produces an empty array
            // with no elements.
            writer.WriteStartArray();
            global::System.Int32 count = value.Count;
            for (int i = 0; i < count; i++)
            {
                // Each element is serialized with the ScannedContactResponse metadata, so any
                // converter or settings that metadata carries govern how the element is written.
                // The cast has no effect because the element already has that type.
                global::System.Text.Json.JsonSerializer.Serialize<global::ZaltaNix.Models.Responses.ScannedContactResponse>(writer, (global::ZaltaNix.Models.Responses.ScannedContactResponse)value[i], ScannedContactResponse);
            }

            writer.WriteEndArray();
        }
        /// <summary>
        /// Metadata for type <see cref="global::System.Collections.Generic.List{ShareTemplateCustomTagOption}"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>> ListShareTemplateCustomTagOption
        {
            // Lazily fetches and caches the metadata for a list of share-template custom tag
            // options, using the same ??= pattern as the properties above.
            get => _ListShareTemplateCustomTagOption ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagOption>));
        }

    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS8600
#pragma warning restore CS8601
#pragma warning restore CS8602
#pragma warning restore CS8603
#pragma warning restore CS8604
#pragma warning restore CS8618
#pragma warning restore CS8714
#pragma warning restore CS8765
#pragma warning restore CS8766
#pragma warning restore CS8767
#pragma warning restore CS9074
#pragma warning restore SYSLIB1223
