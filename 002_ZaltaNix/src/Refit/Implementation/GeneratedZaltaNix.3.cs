/*
 * Turns each call on the API interface into an HTTP request and hands it to the Refit runner,
 * which sends it through Client and deserializes the JSON reply. Every method follows the same
 * order: read the settings once, build the relative URI (filling a route placeholder, appending a
 * query string, or using a fixed path), attach a serialized and compression-checked body for the
 * POST and DELETE calls, set the Accept header, add configured options and diagnostic request
 * properties, and then send. The shared state is the _settings field and Client, which every
 * method reads. No method writes to them or keeps anything between calls. How an argument becomes
 * URL text depends on whether the settings use default formatting: if they do, the value is
 * formatted directly; if not, it goes through FormatUrlParameter so the configured formatter
 * decides its text.
 */
namespace Refit.Implementation {
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using global::Refit;
    
    /// <inheritdoc />
    internal static partial class GeneratedZaltaNix
    {
        /// <inheritdoc cref="global::ZaltaNix.Contracts.Api.IZaltaNixApi" />
        private sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.AddContactsToListResult> AddContactsToEmailListAsync(int listId, global::ZaltaNix.Models.Responses.AddContactsToListRequest request)
            {
                // Settings are read into a local once, so the formatting check, body creation,
                // header validation and send in this call all use the same settings object.
                var ____Settings = _settings;
                // True selects the typed BuildRequestPath<int> branch, which formats listId
                // itself. False routes listId through FormatUrlParameter so the formatter in
                // settings produces its text. Both branches fill the same placeholder span.
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The pair (21, 29) locates "{listId}" in the template: "/api/mailcoach/lists/" is
                // 21 characters, so the placeholder starts at index 21, and its eight characters
                // end before 29. With listId = 42 that span is replaced, giving
                // "/api/mailcoach/lists/42/contacts". BuildRelativeUri then resolves this path
                // against Client according to UrlResolution. AllowUnmatchedRouteParameters is
                // passed through so the runner applies the configured rule for route parameters.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/lists/{listId}/contacts", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 29), listId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/contacts", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 29), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, listId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                // The request object is serialized with the default body method. The last argument
                // is the inverse of Buffered, so this body and the Buffered flag passed to
                // SendAsync below follow the same setting.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Responses.AddContactsToListRequest>(____Settings, request, global::Refit.BodySerializationMethod.Default, !____Settings.Buffered);
                // Compression is None for this endpoint. Content is still reassigned from the
                // result, so whatever CompressBodyContent returns is what gets sent.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____Request.Content, ____Settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                // Asks for a JSON reply. ValidateHeaders from settings decides whether the header
                // value is checked when it is set.
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                // Configured options are looked up for the interface type, so every method in this
                // class receives the same configured set.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // The method name and the unfilled template are attached as request properties.
                // Handlers later in the client pipeline can then tell which call made the request
                // without parsing the expanded URI.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "AddContactsToEmailListAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}/contacts");
                // The arguments are boxed into an array only when capture is on, so no array is
                // allocated otherwise. The order matches the method's parameter list.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { listId, request });
                // The reply is deserialized as AddContactsToListResult. Because this request
                // carries a body, Buffered is passed here, while the body-less GET methods pass
                // false. The interface method takes no token, so CancellationToken.None is used
                // and a caller can't cancel the send through this call.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.AddContactsToListResult, global::ZaltaNix.Models.Responses.AddContactsToListResult>(Client, ____Request, ____Settings, false, true, ____Settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteEmailListSubscribersAsync(int listId, global::ZaltaNix.Models.Responses.DeleteSubscribersRequest request)
            {
                // Snapshot of settings for this call. Every step below reads this local rather
                // than the field.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // Builds a DELETE request. Its template shares the "/api/mailcoach/lists/" prefix
                // with the contacts route, so "{listId}" occupies the same span (21, 29). With
                // listId = 7 the path becomes "/api/mailcoach/lists/7/subscribers".
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/lists/{listId}/subscribers", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 29), listId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/subscribers", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 29), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, listId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                // This DELETE sends a JSON body built from the request argument, serialized the
                // same way as the POST bodies in this class.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Responses.DeleteSubscribersRequest>(____Settings, request, global::Refit.BodySerializationMethod.Default, !____Settings.Buffered);
                // No compression is requested, and Content takes whatever CompressBodyContent
                // returns.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____Request.Content, ____Settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                // The JSON Accept header is set even though this call returns no result object.
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteEmailListSubscribersAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}/subscribers");
                // Captured arguments are listId followed by the request body, in parameter order.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { listId, request });
                // SendVoidAsync matches the interface's plain Task return. The task only reports
                // that the send finished; no reply is turned into a result. Buffered is passed
                // because a body is attached.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(Client, ____Request, ____Settings, ____Settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ContactEmailListsPage> GetContactEmailListsAsync(int userContactId)
            {
                // Settings snapshot used by every step of this GET.
                var ____Settings = _settings;
                // Chooses between direct formatting of userContactId and the configured formatter.
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The pair (24, 39) locates "{userContactId}": "/api/user/user-contacts/" is 24
                // characters and the placeholder is 15, ending before 39. With userContactId = 5
                // the path is "/api/user/user-contacts/5/email-lists".
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/user/user-contacts/{userContactId}/email-lists", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(24, 39), userContactId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/user/user-contacts/{userContactId}/email-lists", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(24, 39), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, userContactId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                // A GET carries no body, so there are no content or compression steps and the
                // header follows the URI directly.
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetContactEmailListsAsync");
                // The recorded template keeps the braces, not the filled-in id.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/user-contacts/{userContactId}/email-lists");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { userContactId });
                // The reply is deserialized into a ContactEmailListsPage. With no body, false is
                // passed where the body-carrying methods pass Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ContactEmailListsPage, global::ZaltaNix.Models.Responses.ContactEmailListsPage>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>> GetShareTemplatesForUserAsync(int is_app)
            {
                // Settings snapshot for this query-string request.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The builder starts from the fixed path. Parameters are appended as query keys,
                // and Build returns the path with its query string.
                var ____QueryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/share-templates/user", false);
                // is_app is an int, so it can't be null and the key is always added. Only the way
                // its text is made changes: a direct typed format in default mode, or otherwise
                // FormatUrlParameter with the ______is_appAttributeProvider field, unlike route
                // values, which use the Empty provider.
                if (____UsesDefaultUrlParameterFormatting)
                    ____QueryBuilder.AddFormattedPreEscapedKey<int>("is_app", is_app, null, false);
                else
                    ____QueryBuilder.AddPreEscapedKey("is_app", global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, is_app, ______is_appAttributeProvider, typeof(int)), false);
                // BuildRelativeUri receives the finished path plus query from the builder instead
                // of a template with a placeholder span.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____QueryBuilder.Build(), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetShareTemplatesForUserAsync");
                // The recorded template is the bare path, without the is_app query string.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/user");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { is_app });
                // The reply is a JSON array deserialized into a List of ShareTemplateResponse.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>> GetRecentShareTemplatesForUserAsync()
            {
                // This method has no parameters, so it skips the formatting-mode check.
                var ____Settings = _settings;
                // The literal path goes straight to BuildRelativeUri with nothing to fill or
                // append.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/share-templates/user/recent", ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetRecentShareTemplatesForUserAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/user/recent");
                // Array.Empty<object>() records an empty argument list without allocating a new
                // array on each call.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, Array.Empty<object>());
                // Same list type as GetShareTemplatesForUserAsync, sent without a body.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ShareTemplateResponse> GetShareTemplateAsync(int templateId)
            {
                // Settings snapshot for this GET.
                var ____Settings = _settings;
                // Picks typed or configured formatting for templateId.
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The pair (21, 33) locates "{templateId}": "/api/share-templates/" is 21
                // characters and the placeholder is 12, ending before 33. With templateId = 12 the
                // path is "/api/share-templates/12". The same span recurs in every share-template
                // route below because they share this prefix.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/share-templates/{templateId}", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 33), templateId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/share-templates/{templateId}", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 33), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, templateId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetShareTemplateAsync");
                // The recorded template keeps "{templateId}" unfilled.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/{templateId}");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { templateId });
                // The reply is deserialized as a single ShareTemplateResponse, with no body and no
                // cancellation token.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ShareTemplateResponse, global::ZaltaNix.Models.Responses.ShareTemplateResponse>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.EmailVerificationVerifyResponse> VerifyEmailAsync(global::ZaltaNix.Models.Responses.EmailVerificationVerifyRequest request)
            {
                // Settings snapshot for this POST.
                var ____Settings = _settings;
                // A fixed path with no route or query parameters, so no formatting check is
                // needed.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/email-verification/verify", ____Settings.UrlResolution ));
                // The request object becomes the JSON body. Its buffering flag is the inverse of
                // Buffered, matching the send below.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Responses.EmailVerificationVerifyRequest>(____Settings, request, global::Refit.BodySerializationMethod.Default, !____Settings.Buffered);
                // No compression, and Content takes the returned content.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____Request.Content, ____Settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "VerifyEmailAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/email-verification/verify");
                // Only the request body is captured, as the method's sole argument.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                // The reply is deserialized into EmailVerificationVerifyResponse. Buffered is
                // passed because a body is sent.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailVerificationVerifyResponse, global::ZaltaNix.Models.Responses.EmailVerificationVerifyResponse>(Client, ____Request, ____Settings, false, true, ____Settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.EmailVerificationBounceResponse> DidLastMessageBounceAsync(string email)
            {
                // Settings snapshot for this query-string GET.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The builder starts from the fixed path, and email is the only key it may gain.
                var ____QueryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/email-verification/did-last-message-bounce", false);
                // A null email adds no key, so the request goes to the bare path with no query
                // string. A non-null value is passed as-is in default mode, or otherwise through
                // FormatUrlParameter with ______emailAttributeProvider0.
                if (email != null)
                    ____QueryBuilder.AddPreEscapedKey("email", ____UsesDefaultUrlParameterFormatting ? email : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, email, ______emailAttributeProvider0, typeof(string)), false);
                // The URI is built from the builder's output, with or without the email key.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____QueryBuilder.Build(), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "DidLastMessageBounceAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/email-verification/did-last-message-bounce");
                // The captured array holds email even when it is null and was left out of the
                // query.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { email });
                // The reply is deserialized into EmailVerificationBounceResponse. No body, so
                // false is passed for buffering.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailVerificationBounceResponse, global::ZaltaNix.Models.Responses.EmailVerificationBounceResponse>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.ShareTemplateRenderResponse> RenderShareTemplateAsync(int templateId, global::ZaltaNix.Models.Requests.ShareTemplateRenderRequest request)
            {
                // Settings snapshot for this POST.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // Uses the same (21, 33) span as the other share-template routes. With templateId
                // = 3 the path becomes "/api/share-templates/3/render".
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/share-templates/{templateId}/render", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 33), templateId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/share-templates/{templateId}/render", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 33), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, templateId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                // The body type is ShareTemplateRenderRequest, serialized with the default method
                // and the inverse of Buffered.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.ShareTemplateRenderRequest>(____Settings, request, global::Refit.BodySerializationMethod.Default, !____Settings.Buffered);
                // No compression, and Content takes the returned content.
                ____Request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____Request.Content, ____Settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "RenderShareTemplateAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/{templateId}/render");
                // Captured arguments are templateId and then the body, in parameter order.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { templateId, request });
                // The reply is deserialized into ShareTemplateRenderResponse. Buffered is passed
                // because a body is sent.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.ShareTemplateRenderResponse, global::ZaltaNix.Models.Responses.ShareTemplateRenderResponse>(Client, ____Request, ____Settings, false, true, ____Settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateSubjectLineResponse>> GetShareTemplateSubjectLinesAsync(int templateId)
            {
                // Settings snapshot for this GET.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The "{templateId}" span is again (21, 33). With templateId = 12 the path is
                // "/api/share-templates/12/subject-lines".
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/share-templates/{templateId}/subject-lines", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 33), templateId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/share-templates/{templateId}/subject-lines", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 33), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, templateId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetShareTemplateSubjectLinesAsync");
                // The recorded template keeps the placeholder unfilled.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/{templateId}/subject-lines");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { templateId });
                // The reply is a JSON array deserialized into a List of
                // ShareTemplateSubjectLineResponse.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateSubjectLineResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateSubjectLineResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagResponse>> GetShareTemplateCustomTagsAsync(int template_id)
            {
                // Settings snapshot for this query-string GET.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // Here the template id is sent as the template_id query key on a fixed path, not
                // as a route segment as in the share-template routes above.
                var ____QueryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/share-template-custom-tags", false);
                // An int is never null, so template_id is always appended. The formatting mode
                // only decides whether it is formatted directly or through FormatUrlParameter with
                // ______template_idAttributeProvider.
                if (____UsesDefaultUrlParameterFormatting)
                    ____QueryBuilder.AddFormattedPreEscapedKey<int>("template_id", template_id, null, false);
                else
                    ____QueryBuilder.AddPreEscapedKey("template_id", global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, template_id, ______template_idAttributeProvider, typeof(int)), false);
                // The URI is built from the builder's path and query.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____QueryBuilder.Build(), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetShareTemplateCustomTagsAsync");
                // The recorded template omits the query key.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-template-custom-tags");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { template_id });
                // The reply is deserialized into a List of ShareTemplateCustomTagResponse.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.ShareTemplateCustomTagResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>> GetEmailFragmentsAsync(string status)
            {
                // Settings snapshot for this query-string GET.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // The builder starts from the fixed fragments path.
                var ____QueryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/email-fragments", false);
                // A null status leaves the query empty, so the request asks the bare path with no
                // status filter. A non-null status is passed as-is in default mode, or otherwise
                // through FormatUrlParameter.
                if (status != null)
                    ____QueryBuilder.AddPreEscapedKey("status", ____UsesDefaultUrlParameterFormatting ? status : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, status, ______statusAttributeProvider, typeof(string)), false);
                // The URI comes from the builder, with or without status.
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____QueryBuilder.Build(), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetEmailFragmentsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/email-fragments");
                // Captures status even when it is null.
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { status });
                // The reply is deserialized into a List of EmailFragmentResponse.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>> GetShareTemplateEmailFragmentsAsync(int templateId)
            {
                // Settings snapshot for this GET.
                var ____Settings = _settings;
                var ____UsesDefaultUrlParameterFormatting = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____Settings);
                // Same (21, 33) span as the other share-template routes. With templateId = 12 the
                // path becomes "/api/share-templates/12/email-fragments".
                var ____Request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____UsesDefaultUrlParameterFormatting ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/share-templates/{templateId}/email-fragments", ____Settings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(21, 33), templateId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/share-templates/{templateId}/email-fragments", ____Settings.AllowUnmatchedRouteParameters, (new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>(new global::System.ValueTuple<int, int>(21, 33), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____Settings, templateId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))))), ____Settings.UrlResolution ));
                global::Refit.GeneratedRequestRunner.SetHeader(____Request, "Accept", "application/json", ____Settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____Request, ____Settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodName, "GetShareTemplateEmailFragmentsAsync");
                // The recorded template keeps "{templateId}" rather than the id.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/share-templates/{templateId}/email-fragments");
                if (____Settings.CaptureMethodArguments)
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____Request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { templateId });
                // Returns the same list type as GetEmailFragmentsAsync, but for a single template,
                // fetched without a body or a cancellation token.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.EmailFragmentResponse>>(Client, ____Request, ____Settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
