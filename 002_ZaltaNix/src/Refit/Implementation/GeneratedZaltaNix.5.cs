/*
 * Implements the IZaltaNixApi calls for playlist presentations, conversation creation, contact
 * identification from an uploaded file, and scanned contacts. Each call becomes an
 * HttpRequestMessage that is handed to GeneratedRequestRunner to send. Every method follows the
 * same order: snapshot _settings, build the relative path (route placeholders replaced by argument
 * values, or a query string), attach any body, set the Accept header, attach request options, then
 * send. Path and query values take a fast path when the settings use default URL parameter
 * formatting, and otherwise go through FormatUrlParameter with their declared type and attribute
 * provider. The static constructor fills the shared attribute providers and PATCH method objects
 * that some of these methods read, so they are set before any call runs.
 */
#pragma warning disable
#nullable enable
namespace Refit.Implementation
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Text.Json;
    using System.CodeDom.Compiler;
    using RefitInternalGenerated.ZaltaNix;

    internal static partial class GeneratedZaltaNix
    {
        private sealed partial class @ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task RemovePlaylistPresentationAsync(string @playlistUuid, int @presentationId, global::System.Threading.CancellationToken @cancellationToken)
            {
                // Reads _settings once, so every step of this request sees the same settings
                // object even if the field is reassigned during the call.
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                var method = global::System.Net.Http.HttpMethod.Delete;
                var client = Client;
                // The same route text is recorded below as the RelativePathTemplate option, so
                // both strings must be changed together.
                var template = "/api/app/playlists/{playlistUuid}/presentations/{presentationId}";
                var allowUnmatched = settings.AllowUnmatchedRouteParameters;
                // Each pair is the start index and exclusive end of one placeholder, braces
                // included, in template. "/api/app/playlists/" is 19 characters, so
                // "{playlistUuid}" (14 characters) spans 19 to 33. "/presentations/" adds 15, so
                // "{presentationId}" (16 characters) spans 48 to 64. Any edit to the template text
                // must move these numbers with it.
                global::System.ReadOnlySpan<((int, int), string)> segments =
                [
                    ((19, 33), defaultFormatting ? @playlistUuid : GeneratedRequestRunner.FormatUrlParameter(settings, @playlistUuid, GeneratedParameterAttributeProvider.Empty, typeof(string))),
                    ((48, 64), defaultFormatting ? GeneratedRequestRunner.FormatInvariant<int>(@presentationId, null) : GeneratedRequestRunner.FormatUrlParameter(settings, @presentationId, GeneratedParameterAttributeProvider.Empty, typeof(int))),
                ];
                // BuildRequestPath puts each formatted value in place of its marked range, passing
                // allowUnmatched from settings. BuildRelativeUri then resolves the path according
                // to settings.UrlResolution. For plain values such as uuid "abc" and id 7, the
                // route reads /api/app/playlists/abc/presentations/7.
                var message = new HttpRequestMessage(method, GeneratedRequestRunner.BuildRelativeUri(client, GeneratedRequestRunner.BuildRequestPath(template, allowUnmatched, segments), settings.UrlResolution));
                // Asks for a JSON response, with settings.ValidateHeaders passed through to govern
                // how the header is set.
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                // Adds whatever request options the settings configure for the IZaltaNixApi
                // interface type.
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // The MethodName and RelativePathTemplate options let handlers in the HttpClient
                // pipeline see which interface method and which route produced this message.
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "RemovePlaylistPresentationAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}/presentations/{presentationId}");
                // The arguments are boxed into an array and stored on the message only when
                // capture is enabled, so the usual path allocates nothing for them.
                if (settings.CaptureMethodArguments)
                {
                    // The captured array includes the cancellation token as well as the route
                    // values.
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @playlistUuid, @presentationId, @cancellationToken });
                }
                // DELETE carries no body, so the fourth argument is a fixed false. The caller's
                // token is passed on so the send can be cancelled.
                return GeneratedRequestRunner.SendVoidAsync(Client, message, settings, false, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task MovePlaylistPresentationAsync(string @playlistUuid, int @presentationId, global::ZaltaNix.Models.Requests.PlaylistMoveRequest @request, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                // PUT to the same route with a "/move" suffix. Both placeholders sit before the
                // suffix, so the offsets stay 19 to 33 and 48 to 64, as in
                // RemovePlaylistPresentationAsync.
                var method = global::System.Net.Http.HttpMethod.Put;
                var client = Client;
                var template = "/api/app/playlists/{playlistUuid}/presentations/{presentationId}/move";
                var allowUnmatched = settings.AllowUnmatchedRouteParameters;
                global::System.ReadOnlySpan<((int, int), string)> segments =
                [
                    ((19, 33), defaultFormatting ? @playlistUuid : GeneratedRequestRunner.FormatUrlParameter(settings, @playlistUuid, GeneratedParameterAttributeProvider.Empty, typeof(string))),
                    ((48, 64), defaultFormatting ? GeneratedRequestRunner.FormatInvariant<int>(@presentationId, null) : GeneratedRequestRunner.FormatUrlParameter(settings, @presentationId, GeneratedParameterAttributeProvider.Empty, typeof(int))),
                ];
                var message = new HttpRequestMessage(method, GeneratedRequestRunner.BuildRelativeUri(client, GeneratedRequestRunner.BuildRequestPath(template, allowUnmatched, segments), settings.UrlResolution));
                // Serializes request with the default body serialization method. The last argument
                // is the inverse of settings.Buffered, so this flag and the buffering setting
                // always take opposite values.
                message.Content = GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.PlaylistMoveRequest>(settings, @request, global::Refit.BodySerializationMethod.Default, !settings.Buffered);
                // Passes RequestCompression.None with CompressionLevel.Optimal. The result
                // replaces message.Content, so whatever CompressBodyContent returns is what gets
                // sent.
                message.Content = GeneratedRequestRunner.CompressBodyContent(message.Content, settings, RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "MovePlaylistPresentationAsync");
                // The recorded template keeps the /move suffix, which separates this route from
                // the DELETE one above in any handler that reads the option.
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}/presentations/{presentationId}/move");
                if (settings.CaptureMethodArguments)
                {
                    // The request body object is captured alongside the route values and the
                    // token.
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @playlistUuid, @presentationId, @request, @cancellationToken });
                }
                // Unlike the DELETE calls, this passes settings.Buffered, matching the buffering
                // choice made when the body was created.
                return GeneratedRequestRunner.SendVoidAsync(Client, message, settings, settings.Buffered, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.HelpScoutConversationResponse> CreateHelpScoutConversationAsync(global::ZaltaNix.Models.Requests.HelpScoutConversationRequest @request)
            {
                var settings = _settings;
                // The route has no placeholders, so the literal path goes straight to
                // BuildRelativeUri without a BuildRequestPath step.
                var message = new HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/helpscout/conversations", settings.UrlResolution));
                // The request object is serialized with the default method, using the same
                // inverse-of-Buffered flag as the other body-carrying calls.
                message.Content = GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.HelpScoutConversationRequest>(settings, @request, global::Refit.BodySerializationMethod.Default, !settings.Buffered);
                message.Content = GeneratedRequestRunner.CompressBodyContent(message.Content, settings, RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "CreateHelpScoutConversationAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/helpscout/conversations");
                if (settings.CaptureMethodArguments)
                {
                    // Only request is captured, because the method takes no other parameter.
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @request });
                }
                // The method has no token parameter, so CancellationToken.None is sent and the
                // caller cannot cancel this request through this call. Both type arguments name
                // the same response type, and settings.Buffered is passed as in the other calls
                // that send a body.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.HelpScoutConversationResponse, global::ZaltaNix.Models.Responses.HelpScoutConversationResponse>(Client, message, settings, false, true, settings.Buffered, global::System.Threading.CancellationToken.None);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ScannedContactSubmitResponse> IdentifyContactAsync(global::Refit.StreamPart @file, string? @language, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                // The literal path needs no route formatting; the request body is a multipart form
                // built below.
                var message = new HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/ocr/identify-contact", settings.UrlResolution));
                // The boundary is a fixed string, so every upload from this method uses the same
                // multipart separator.
                var multipart = new global::System.Net.Http.MultipartFormDataContent("----MyGreatBoundary");
                // A null file adds no part. If language is also null, the form is sent with no
                // parts at all.
                if (@file is not null)
                {
                    // StreamPart is a Refit MultipartItem, so the cast gives access to ToContent,
                    // Name and FileName.
                    var part = (global::Refit.MultipartItem)@file;
                    // The form field name falls back to "file" when Name is null, and the file
                    // name falls back to "file" when FileName is null or empty. For example, a
                    // part with Name null and FileName "card.jpg" is added as field "file" with
                    // file name "card.jpg".
                    multipart.Add(part.ToContent(), part.Name ?? "file", string.IsNullOrEmpty(part.FileName) ? "file" : part.FileName);
                }
                if (@language != null)
                {
                    // language becomes a plain text field named "language" whenever it is not
                    // null, so an empty string is still sent as an empty field.
                    multipart.Add(new global::System.Net.Http.StringContent(@language), "language");
                }
                // The multipart content is used as it is, with no serialization or compression
                // step, unlike the JSON bodies above.
                message.Content = multipart;
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "IdentifyContactAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/ocr/identify-contact");
                if (settings.CaptureMethodArguments)
                {
                    // object?[] is used because file and language may be null.
                    GeneratedRequestRunner.AddRequestProperty<object?[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { @file, @language, @cancellationToken });
                }
                // A fixed false sits where the JSON-body calls pass settings.Buffered.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ScannedContactSubmitResponse, global::ZaltaNix.Models.Responses.ScannedContactSubmitResponse>(Client, message, settings, false, true, false, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ScannedContactListResponse> GetScannedContactsAsync(int @per_page, string? @cursor, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                // The query builder starts from the bare path and collects the query parameters
                // added below.
                var query = new GeneratedQueryStringBuilder("/api/scanned-contacts", false);
                // per_page is an int and cannot be null, so it is always added; this branch only
                // chooses how it is formatted.
                if (defaultFormatting)
                {
                    // Default formatting formats the int directly. For example, per_page 20 gives
                    // the value "20" under the key "per_page".
                    query.AddFormattedPreEscapedKey<int>("per_page", @per_page, null, false);
                }
                else
                {
                    // With custom formatting, the value goes through FormatUrlParameter with
                    // ______per_pageAttributeProvider6, which carries a default QueryAttribute set
                    // in the static constructor.
                    query.AddPreEscapedKey("per_page", GeneratedRequestRunner.FormatUrlParameter(settings, @per_page, ______per_pageAttributeProvider6, typeof(int)), false);
                }
                // A null cursor leaves the key out entirely, so a call with cursor null sends only
                // per_page.
                if (@cursor != null)
                {
                    // A non-null cursor goes in unchanged on the default path. Otherwise it goes
                    // through the formatter with ______cursorAttributeProvider6.
                    query.AddPreEscapedKey("cursor", defaultFormatting ? @cursor : GeneratedRequestRunner.FormatUrlParameter(settings, @cursor, ______cursorAttributeProvider6, typeof(string)), false);
                }
                // query.Build() yields the path plus query string, which BuildRelativeUri then
                // resolves.
                var message = new HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, query.Build(), settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "GetScannedContactsAsync");
                // The recorded template is the bare path, without the query string.
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/scanned-contacts");
                if (settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty<object?[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { @per_page, @cursor, @cancellationToken });
                }
                // A GET with no body, so false is passed where body-carrying calls pass
                // settings.Buffered.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ScannedContactListResponse, global::ZaltaNix.Models.Responses.ScannedContactListResponse>(Client, message, settings, false, true, false, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ScannedContactResponse> GetScannedContactAsync(int @id, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                var method = global::System.Net.Http.HttpMethod.Get;
                var client = Client;
                string path;
                // There is only one route value, so two shapes are used. Custom formatting formats
                // it first and builds a one-element span. Default formatting calls a generic
                // overload that takes the int directly.
                if (!defaultFormatting)
                {
                    // "/api/scanned-contacts/" is 22 characters, so "{id}" spans 22 to 26
                    // (exclusive end). The same pair appears in both branches and in the PATCH and
                    // DELETE methods below.
                    var template = "/api/scanned-contacts/{id}";
                    var allowUnmatched = settings.AllowUnmatchedRouteParameters;
                    ((int, int), string) segment = ((22, 26), GeneratedRequestRunner.FormatUrlParameter(settings, @id, GeneratedParameterAttributeProvider.Empty, typeof(int)));
                    // The span wraps the local segment by reference through in, so no array is
                    // allocated; the span is consumed before segment goes out of scope.
                    path = GeneratedRequestRunner.BuildRequestPath(template, allowUnmatched, new global::System.ReadOnlySpan<((int, int), string)>(in segment));
                }
                else
                {
                    // Receives the raw id and the 22 to 26 range. For example, id 42 fills that
                    // range, giving /api/scanned-contacts/42.
                    path = GeneratedRequestRunner.BuildRequestPath<int>("/api/scanned-contacts/{id}", settings.AllowUnmatchedRouteParameters, (22, 26), @id);
                }
                var message = new HttpRequestMessage(method, GeneratedRequestRunner.BuildRelativeUri(client, path, settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "GetScannedContactAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/scanned-contacts/{id}");
                if (settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @id, @cancellationToken });
                }
                // A GET carries no body, so false is passed where body-carrying calls pass
                // settings.Buffered.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ScannedContactResponse, global::ZaltaNix.Models.Responses.ScannedContactResponse>(Client, message, settings, false, true, false, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ScannedContactResponse> PatchScannedContactAsync(int @id, global::System.Collections.Generic.Dictionary<string, object> @body, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                // The static constructor sets ______httpMethod1 to an HttpMethod for "PATCH", and
                // every call reuses that one object instead of creating one per request.
                var method = ______httpMethod1;
                var client = Client;
                string path;
                // Same one-segment path construction and 22 to 26 offsets as
                // GetScannedContactAsync.
                if (!defaultFormatting)
                {
                    var template = "/api/scanned-contacts/{id}";
                    var allowUnmatched = settings.AllowUnmatchedRouteParameters;
                    ((int, int), string) segment = ((22, 26), GeneratedRequestRunner.FormatUrlParameter(settings, @id, GeneratedParameterAttributeProvider.Empty, typeof(int)));
                    path = GeneratedRequestRunner.BuildRequestPath(template, allowUnmatched, new global::System.ReadOnlySpan<((int, int), string)>(in segment));
                }
                else
                {
                    path = GeneratedRequestRunner.BuildRequestPath<int>("/api/scanned-contacts/{id}", settings.AllowUnmatchedRouteParameters, (22, 26), @id);
                }
                var message = new HttpRequestMessage(method, GeneratedRequestRunner.BuildRelativeUri(client, path, settings.UrlResolution));
                // The dictionary is serialized as the whole body, so only the keys it holds are
                // sent to the server.
                message.Content = GeneratedRequestRunner.CreateBodyContent<global::System.Collections.Generic.Dictionary<string, object>>(settings, @body, global::Refit.BodySerializationMethod.Default, !settings.Buffered);
                message.Content = GeneratedRequestRunner.CompressBodyContent(message.Content, settings, RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "PatchScannedContactAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/scanned-contacts/{id}");
                if (settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @id, @body, @cancellationToken });
                }
                // settings.Buffered is passed as in the other body-carrying calls, and the
                // response is read as ScannedContactResponse.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ScannedContactResponse, global::ZaltaNix.Models.Responses.ScannedContactResponse>(Client, message, settings, false, true, settings.Buffered, @cancellationToken);
            }
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteScannedContactAsync(int @id, global::System.Threading.CancellationToken @cancellationToken)
            {
                var settings = _settings;
                var defaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                // Same route and offsets as GetScannedContactAsync; only the method differs, with
                // no body and no response value.
                var method = global::System.Net.Http.HttpMethod.Delete;
                var client = Client;
                string path;
                if (!defaultFormatting)
                {
                    var template = "/api/scanned-contacts/{id}";
                    var allowUnmatched = settings.AllowUnmatchedRouteParameters;
                    ((int, int), string) segment = ((22, 26), GeneratedRequestRunner.FormatUrlParameter(settings, @id, GeneratedParameterAttributeProvider.Empty, typeof(int)));
                    path = GeneratedRequestRunner.BuildRequestPath(template, allowUnmatched, new global::System.ReadOnlySpan<((int, int), string)>(in segment));
                }
                else
                {
                    path = GeneratedRequestRunner.BuildRequestPath<int>("/api/scanned-contacts/{id}", settings.AllowUnmatchedRouteParameters, (22, 26), @id);
                }
                var message = new HttpRequestMessage(method, GeneratedRequestRunner.BuildRelativeUri(client, path, settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(message, "Accept", "application/json", settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(message, settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteScannedContactAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(message, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/scanned-contacts/{id}");
                if (settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty<object[]>(message, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { @id, @cancellationToken });
                }
                // No body, so false is passed, as in RemovePlaylistPresentationAsync, and the
                // caller's token allows cancellation.
                return GeneratedRequestRunner.SendVoidAsync(Client, message, settings, false, @cancellationToken);
            }
            /// <summary>
            /// Runs once, before the type is first used, and fills the static attribute providers
            /// and PATCH method objects. Query parameters and PATCH calls read these through
            /// fields. Every provider here except ______listIdsAttributeProvider carries one
            /// default QueryAttribute.
            /// </summary>
            static ZaltaNixContractsApiIZaltaNixApi()
            {
                // Each provider pairs the QueryAttribute type with a one-element array holding a
                // fresh QueryAttribute, which is what FormatUrlParameter receives as the
                // parameter's declared attributes.
                ______include_teamsAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______emailAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______sourceAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______include_filesAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______chunkAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______use_cursorAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______chunk_sizeAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                // The field names share a stem and differ only by numbered suffix.
                // GetScannedContactsAsync above reads ______per_pageAttributeProvider6 and
                // ______cursorAttributeProvider6, not this one.
                ______per_pageAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______includeAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______order_dirAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______maxAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider1 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider1 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider2 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider2 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider3 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider3 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider4 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______minAttributeProvider4 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______start_atAttributeProvider5 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______includeAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider1 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider1 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                // This provider holds two attributes. The first is a QueryAttribute with
                // CollectionFormat.Multi, under which Refit writes each collection item as its own
                // key and value pair. The second is an AliasAsAttribute naming the key
                // "list_ids[]", so ids 3 and 5 become two list_ids[] entries.
                ______listIdsAttributeProvider = new GeneratedParameterAttributeProvider(new global::System.Collections.Generic.Dictionary<global::System.Type, object[]>
                {
                    { typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute(collectionFormat: global::Refit.CollectionFormat.Multi) } },
                    { typeof(global::Refit.AliasAsAttribute), new object[] { new global::Refit.AliasAsAttribute("list_ids[]") } }
                });
                // Back to single default QueryAttribute providers for the remaining query
                // parameters.
                ______cursorAttributeProvider2 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider2 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______is_appAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______emailAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______template_idAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______statusAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider3 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider3 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______mailgun_message_idAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider4 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______pageAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______include_shared_linkAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider4 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                // Three separate HttpMethod objects for "PATCH" are created here and at the two
                // later lines. HttpMethod compares by method name, so they are equal to one
                // another.
                ______httpMethod = new global::System.Net.Http.HttpMethod("PATCH");
                ______api_tokenAttributeProvider = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______statusAttributeProvider0 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider5 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______per_pageAttributeProvider5 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______httpMethod0 = new global::System.Net.Http.HttpMethod("PATCH");
                // These two are the providers that GetScannedContactsAsync passes for per_page and
                // cursor when custom formatting is active.
                ______per_pageAttributeProvider6 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                ______cursorAttributeProvider6 = new GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), new object[] { new global::Refit.QueryAttribute() });
                // This is the field that PatchScannedContactAsync reads for its method, so it must
                // stay assigned here for that call to work.
                ______httpMethod1 = new global::System.Net.Http.HttpMethod("PATCH");
            }
        }
    }
}
#pragma warning restore
