/*
 * Implements the ZaltaNix API interface as a Refit client, where each method turns its arguments
 * into one HttpRequestMessage and passes it to Refit's GeneratedRequestRunner to send over the
 * HttpClient in Client. Every method follows the same order: build the URL from a path template
 * and any route values, attach and compress a body if there is one, set headers, attach options
 * and request properties, optionally record the arguments, then send. The settings in _settings
 * are shared by all methods and decide URL parameter formatting, unmatched route handling, header
 * validation, buffering and argument capture. Methods with a typed result use SendAsync to read
 * the response as that type, and the rest use SendVoidAsync and return a bare Task.
 */
namespace Refit.Implementation
{
    internal static partial class GeneratedZaltaNix
    {
        private sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
#pragma warning disable
            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.SubmitFormResponseAsync"/>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.FormSubmissionApiResponse> SubmitFormResponseAsync(int formId, object data)
            {
                // The route value is substituted in one of two ways. If the settings use the
                // default URL formatting, the raw int goes in with the span (15, 23). Otherwise
                // FormatUrlParameter first turns it into a string. The span marks "{formId}" in
                // the template: "/api/app/forms/" is 15 characters and the 8-character placeholder
                // ends at 23. If the template text changes, these offsets must change with it.
                var ____request = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings)
                    ? new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/forms/{formId}/responses", _settings.AllowUnmatchedRouteParameters, (15, 23), formId), _settings.UrlResolution))
                    : new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/forms/{formId}/responses", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((15, 23), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)formId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))),}), _settings.UrlResolution));
                // Only data goes into the body, because formId is used in the path. The last
                // argument is the negation of _settings.Buffered, so when buffering is on this
                // flag is off, and the reverse.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, data, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                // The compression step runs on the content made just above, so it must come after
                // the Content assignment. RequestCompression.None is passed, so
                // CompressionLevel.Optimal has no effect on the bytes sent.
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                // SetHeader is told to validate the header only when _settings.ValidateHeaders is
                // true.
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                // Options configured for the IZaltaNixApi interface are attached before the
                // per-call properties below, so handlers can read both from the same request.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // The method name is stored as a plain string, so it must be renamed by hand if
                // the interface method is renamed.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "SubmitFormResponseAsync");
                // The stored path is the template with its "{formId}" placeholder, not the
                // filled-in URL. Handlers that read it can therefore group calls by endpoint,
                // whatever the id.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/forms/{formId}/responses");
                
                // The argument list is recorded only when the settings ask for it, so this array
                // is not allocated on the common path.
                if(_settings.CaptureMethodArguments)
                {
                    // The array lists the arguments in the same order as the method's parameters.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {formId, data});
                }
                // ensureSuccessOnSend is false, so this call does not itself check the status
                // code. The default cancellation token means a caller of this method cannot cancel
                // the request.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.FormSubmissionApiResponse, global::ZaltaNix.Models.Responses.FormSubmissionApiResponse>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: _settings.Buffered, cancellationToken: default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.UpdateFormResponseAsync"/>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.FormSubmissionApiResponse> UpdateFormResponseAsync(int responseId, object data)
            {
                // The verb comes from the field ______httpMethod0 and not from a fixed HttpMethod
                // property, so that field decides how this request is sent. The span (25, 37)
                // comes from "/api/app/forms/" (15) plus "responses/" (10), which gives 25, plus
                // the 12 characters of "{responseId}", which gives 37.
                var ____request = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings)
                    ? new global::System.Net.Http.HttpRequestMessage(______httpMethod0, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/forms/responses/{responseId}", _settings.AllowUnmatchedRouteParameters, (25, 37), responseId), _settings.UrlResolution))
                    : new global::System.Net.Http.HttpRequestMessage(______httpMethod0, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/forms/responses/{responseId}", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((25, 37), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)responseId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))),}), _settings.UrlResolution));
                // The body, built from data, is the only content sent. responseId appears only in
                // the URL.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, data, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // This must match the method name, in the same way as the other MethodName
                // entries.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateFormResponseAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/forms/responses/{responseId}");
                
                if(_settings.CaptureMethodArguments)
                {
                    // Both arguments are recorded in parameter order: responseId first, then data.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {responseId, data});
                }
                // Like SubmitFormResponseAsync, this passes the default token, so the send cannot
                // be cancelled by the caller.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.FormSubmissionApiResponse, global::ZaltaNix.Models.Responses.FormSubmissionApiResponse>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: _settings.Buffered, cancellationToken: default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.PostLogBulkUploadAsync"/>
            public global::System.Threading.Tasks.Task PostLogBulkUploadAsync(global::System.Net.Http.HttpContent jsonlBody)
            {
                // The path has no placeholders, so BuildRequestPath is skipped and the literal
                // path goes straight to BuildRelativeUri.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/app/logs/bulk-upload", _settings.UrlResolution));
                // The caller's HttpContent goes through the same CreateBodyContent call as the
                // serialized bodies in the other methods, with BodySerializationMethod.Default.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, jsonlBody, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                // In System.Net.Http, Content-Type belongs to the content and not to the request,
                // so this call must stay after the body has been assigned. It marks the body as
                // newline-delimited JSON, and the two header calls are independent of each other.
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Content-Type", "application/x-ndjson", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "PostLogBulkUploadAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/logs/bulk-upload");
                
                if(_settings.CaptureMethodArguments)
                {
                    // Only the HttpContent object itself is recorded. The bytes are not copied.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {jsonlBody});
                }
                // The response has no typed result. The Buffered setting is passed through, and
                // the default token leaves the upload unable to be cancelled by the caller.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____request, _settings, _settings.Buffered, default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.GetPdfBookmarksAsync"/>
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse>> GetPdfBookmarksAsync()
            {
                // A GET with no route values and no body, so no content or compression step
                // follows.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user/pdf-bookmarks", _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetPdfBookmarksAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/pdf-bookmarks");
                
                if(_settings.CaptureMethodArguments)
                {
                    // When capture is on, an empty array is still recorded, so handlers always
                    // find the property on this request.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {});
                }
                // Unlike the methods that send a body, contextBuffered is fixed at false here
                // rather than taken from _settings.Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse>>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: false, cancellationToken: default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.CreatePdfBookmarkAsync"/>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse> CreatePdfBookmarkAsync(int presentationId, global::ZaltaNix.Models.Responses.UserPdfBookmarkCreateRequest request)
            {
                // Default formatting passes presentationId as an int with the span (24, 40).
                // "/api/user/pdf-bookmarks/" is 24 characters, and "{presentationId}" adds 16,
                // which ends at 40. The other branch first formats the value through
                // FormatUrlParameter.
                var ____request = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings)
                    ? new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/user/pdf-bookmarks/{presentationId}", _settings.AllowUnmatchedRouteParameters, (24, 40), presentationId), _settings.UrlResolution))
                    : new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/user/pdf-bookmarks/{presentationId}", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((24, 40), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)presentationId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))),}), _settings.UrlResolution));
                // The parameter named request is the body. It is a different thing from the
                // ____request message it is attached to.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CreatePdfBookmarkAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/pdf-bookmarks/{presentationId}");
                
                if(_settings.CaptureMethodArguments)
                {
                    // presentationId is recorded as a boxed int, ahead of the body object.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {presentationId, request});
                }
                // The typed result is a single bookmark response, read through the same generic
                // type given twice.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse, global::ZaltaNix.Models.Responses.UserPdfBookmarkResponse>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: _settings.Buffered, cancellationToken: default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.DeletePdfBookmarkAsync"/>
            public global::System.Threading.Tasks.Task DeletePdfBookmarkAsync(int presentationId, string nutrientIdentifier)
            {
                // Two route values are filled here. The choice of formatting is made for each
                // value inside the array, not between two whole requests. On the default path the
                // int goes through FormatInvariant and the string is inserted unchanged. The spans
                // are (24, 40) for "{presentationId}" and (41, 61) for "{nutrientIdentifier}": the
                // placeholder starts after the "/" at index 40 and is 20 characters long.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/user/pdf-bookmarks/{presentationId}/{nutrientIdentifier}", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((24, 40), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.FormatInvariant<int>(presentationId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)presentationId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))), ((41, 61), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? nutrientIdentifier : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)nutrientIdentifier, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string)))}), _settings.UrlResolution));
                // An Accept header is set even though this DELETE returns no typed value.
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "DeletePdfBookmarkAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/pdf-bookmarks/{presentationId}/{nutrientIdentifier}");
                
                if(_settings.CaptureMethodArguments)
                {
                    // Both route values are recorded in parameter order, with the int boxed.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {presentationId, nutrientIdentifier});
                }
                // The buffering flag is a literal false because there is no body, and the default
                // token means the delete cannot be cancelled by the caller.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____request, _settings, false, default);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.GetPlaylistsAsync"/>
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PlaylistResponse>> GetPlaylistsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                // This is the first method in the file that takes a CancellationToken. From here
                // on each method forwards its token to the send.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/app/playlists", _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetPlaylistsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists");
                
                if(_settings.CaptureMethodArguments)
                {
                    // The CancellationToken is itself recorded as one of the arguments, so
                    // handlers see it in the array.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {cancellationToken});
                }
                // The caller's token is passed to SendAsync, unlike the methods above.
                // contextBuffered stays false because a GET carries no body.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PlaylistResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PlaylistResponse>>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: false, cancellationToken: cancellationToken);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.CreatePlaylistAsync"/>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PlaylistResponse> CreatePlaylistAsync(global::ZaltaNix.Models.Requests.PlaylistWriteRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/app/playlists", _settings.UrlResolution));
                // The playlist write request is the only body. The negated Buffered flag matches
                // the other body-bearing methods.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CreatePlaylistAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists");
                
                if(_settings.CaptureMethodArguments)
                {
                    // The order is the request, then the token, matching the parameters.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {request, cancellationToken});
                }
                // The new playlist is returned as a PlaylistResponse, and contextBuffered follows
                // _settings.Buffered because this request has a body.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PlaylistResponse, global::ZaltaNix.Models.Responses.PlaylistResponse>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: _settings.Buffered, cancellationToken: cancellationToken);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.RenamePlaylistAsync"/>
            public global::System.Threading.Tasks.Task RenamePlaylistAsync(string playlistUuid, global::ZaltaNix.Models.Requests.PlaylistRenameRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                // playlistUuid is a string, so on the default path it goes in unchanged, and
                // otherwise through FormatUrlParameter. The span (19, 33) covers "{playlistUuid}":
                // "/api/app/playlists/" is 19 characters and the placeholder is 14.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/playlists/{playlistUuid}", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((19, 33), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? playlistUuid : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)playlistUuid, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))),}), _settings.UrlResolution));
                // The rename body goes with a PUT to the same path that DeletePlaylistAsync uses.
                // Only the verb and the body differ.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "RenamePlaylistAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}");
                
                if(_settings.CaptureMethodArguments)
                {
                    // The uuid, body and token are recorded in parameter order.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {playlistUuid, request, cancellationToken});
                }
                // This returns no value but still passes _settings.Buffered, as the other void
                // calls with a body do. The caller's token is forwarded.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____request, _settings, _settings.Buffered, cancellationToken);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.DeletePlaylistAsync"/>
            public global::System.Threading.Tasks.Task DeletePlaylistAsync(string playlistUuid, global::System.Threading.CancellationToken cancellationToken)
            {
                // This uses the same template and span (19, 33) as the rename, with the DELETE
                // verb and no body.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/playlists/{playlistUuid}", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((19, 33), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? playlistUuid : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)playlistUuid, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))),}), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "DeletePlaylistAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}");
                
                if(_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {playlistUuid, cancellationToken});
                }
                // The buffering flag is false because no content was attached, and the caller's
                // token is forwarded.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____request, _settings, false, cancellationToken);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.CopyPlaylistAsync"/>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PlaylistResponse> CopyPlaylistAsync(string playlistUuid, global::ZaltaNix.Models.Requests.PlaylistWriteRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                // The span stays (19, 33) because the placeholder comes before "/copy". Text added
                // after a placeholder does not move its offsets.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/playlists/{playlistUuid}/copy", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((19, 33), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? playlistUuid : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)playlistUuid, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))),}), _settings.UrlResolution));
                // The copy takes a PlaylistWriteRequest as its body, the same type that
                // CreatePlaylistAsync uses.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CopyPlaylistAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}/copy");
                
                if(_settings.CaptureMethodArguments)
                {
                    // The uuid, body and token are recorded in parameter order.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {playlistUuid, request, cancellationToken});
                }
                // The copy returns a PlaylistResponse, read with contextBuffered following
                // _settings.Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PlaylistResponse, global::ZaltaNix.Models.Responses.PlaylistResponse>(Client, ____request, _settings, ensureSuccessOnSend: false, configureAwait: true, contextBuffered: _settings.Buffered, cancellationToken: cancellationToken);
            }

            /// <inheritdoc cref="ZaltaNix.Contracts.Api.IZaltaNixApi.AddPlaylistPresentationAsync"/>
            public global::System.Threading.Tasks.Task AddPlaylistPresentationAsync(string playlistUuid, global::ZaltaNix.Models.Requests.PlaylistAddPresentationRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                // The span (19, 33) marks "{playlistUuid}" ahead of "/presentations", just as in
                // the copy path.
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/app/playlists/{playlistUuid}/presentations", _settings.AllowUnmatchedRouteParameters, new ((int Start, int End), string value)[]{((19, 33), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? playlistUuid : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, (object)playlistUuid, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))),}), _settings.UrlResolution));
                // The presentation to add is sent as the body.
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, _settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "AddPlaylistPresentationAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/playlists/{playlistUuid}/presentations");
                
                if(_settings.CaptureMethodArguments)
                {
                    // The uuid, body and token are recorded in parameter order.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] {playlistUuid, request, cancellationToken});
                }
                // No result is read back. Buffered is passed through because a body was attached,
                // and the caller's token is forwarded.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____request, _settings, _settings.Buffered, cancellationToken);
            }
#pragma warning restore
        }
    }
}
