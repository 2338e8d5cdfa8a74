/*
 * Turns each call on the IZaltaNixApi interface into one HTTP request sent through Refit's request
 * runner, covering user contact CRM sync, lead retrieval events and attendees, shared links, quick
 * share and device events. Every method reads the shared _settings into a local and builds a
 * relative URI from a path template, filling in route values and, for the two paged calls,
 * optional query values. It attaches a serialized body where the call takes a request object, sets
 * a JSON Accept header and tags the message with options and properties, then hands Client, the
 * message and the settings to SendAsync or SendVoidAsync. Inside each method the message must
 * exist before headers and properties are added, and all of them must be in place before the send.
 * No method keeps state between calls; the only shared inputs are _settings and Client.
 */
#pragma warning disable
namespace Refit.Implementation
{
    #nullable enable

    internal static partial class GeneratedZaltaNix
    {
        private sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <summary>
            /// POSTs a request body to the user's contact CRM sync path and returns the
            /// deserialized start response. The caller's cancellation token goes to the send and is
            /// also recorded among the captured arguments. GetUserContactCrmSyncStatusAsync uses
            /// the very same path template, so the two calls differ only in HTTP verb, body and
            /// response type.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactCrmSyncStartResponse> StartUserContactCrmSyncAsync(int userId, global::ZaltaNix.Models.Requests.UserContactCrmSyncStartRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                // The settings reference is read once into a local, so every later step in this
                // call uses the same settings object even if the _settings field is assigned again
                // while the call runs.
                var ____requestSettings = _settings;
                // This flag chooses between two ways of turning route and query values into text.
                // When true, values go straight to the typed BuildRequestPath overload or to the
                // query builder. When false, each value is first turned into a string by
                // FormatUrlParameter, using the configured settings.
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // The (11, 19) pair marks the placeholder inside the template. "/api/users/" is 11
                // characters, so "{" sits at index 11, and "{userId}" is 8 characters long, so the
                // span ends just before index 19. If the template text is edited, both numbers
                // must move with it in both overloads. The filled path is then resolved against
                // Client according to the UrlResolution setting.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/users/{userId}/contacts/sync-from-crm", ____requestSettings.AllowUnmatchedRouteParameters, (11, 19), userId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/users/{userId}/contacts/sync-from-crm", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((11, 19), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, userId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), ____requestSettings.UrlResolution))
                {
                    // The body is built from request with the default serialization method. The
                    // fourth argument is the inverse of Buffered, so a buffered setting passes
                    // false there. RequestCompression.None is passed, with the Optimal level
                    // alongside it.
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.UserContactCrmSyncStartRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                // This semicolon closes the object-initializer expression that assigns Content, so
                // the body is attached before any header or property below touches the message.
                ;
                // Accept is set to application/json. The ValidateHeaders setting is forwarded, so
                // whether the header value is checked follows the configuration rather than this
                // method.
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                // The interface type is passed so that options configured in the settings can be
                // attached to this message for IZaltaNixApi.
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // The method name and then the template, with {userId} still unfilled, are stored
                // as message properties. Code that later sees the message can then tell which
                // interface call and which template produced it without parsing the final URL.
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "StartUserContactCrmSyncAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/users/{userId}/contacts/sync-from-crm");
                // Comparing with true means arguments are captured only when the setting equals
                // true; in every other case no argument array is allocated.
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    // The arguments are boxed into an object array in parameter order (userId,
                    // request, cancellationToken), so the cancellation token is captured along
                    // with the data.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { userId, request, cancellationToken });
                }
                // Both type arguments are the same response type. The fourth and fifth arguments
                // are fixed as false and true, and the sixth is Buffered, the same setting whose
                // inverse went to CreateBodyContent. The caller's token is the last argument.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactCrmSyncStartResponse, global::ZaltaNix.Models.Responses.UserContactCrmSyncStartResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, ____requestSettings.Buffered, cancellationToken);
            }

            /// <summary>
            /// GETs the sync status for one user from the same path that
            /// StartUserContactCrmSyncAsync posts to, sending no body. The caller's cancellation
            /// token is forwarded to the send and included in the captured arguments.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactCrmSyncStatusResponse> GetUserContactCrmSyncStatusAsync(int userId, global::System.Threading.CancellationToken cancellationToken)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // The span is again (11, 19) because the template text is identical to the start
                // call's. No initializer follows, since this GET carries no content.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/users/{userId}/contacts/sync-from-crm", ____requestSettings.AllowUnmatchedRouteParameters, (11, 19), userId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/users/{userId}/contacts/sync-from-crm", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((11, 19), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, userId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), ____requestSettings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserContactCrmSyncStatusAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/users/{userId}/contacts/sync-from-crm");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { userId, cancellationToken });
                }
                // The sixth argument is fixed as false here, whereas the methods in this class
                // that send a body pass Buffered in that position.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactCrmSyncStatusResponse, global::ZaltaNix.Models.Responses.UserContactCrmSyncStatusResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, false, cancellationToken);
            }

            /// <summary>
            /// Fetches one page of events by cursor. Both parameters may be null, and a null
            /// parameter is left out of the query string entirely rather than sent as an empty key.
            /// The method takes no cancellation token, so default is passed to the send.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EventResponse>> GetEventsPageAsync(int? per_page, string cursor)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // This template has no route placeholders, so the query builder starts from the
                // literal path and query pairs are appended to it, with flattenQueryParameters set
                // to false.
                var ____queryStringBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/app/leadretrieval/events", flattenQueryParameters: false);
                // For example, per_page = 50 with cursor = null adds only per_page, per_page =
                // null with cursor = "x" adds only cursor, and both null leave the bare path.
                if (per_page is not null)
                {
                    if (____usesDefaultUrlParameterFormatting)
                    {
                        // In default mode the int value itself goes to AddFormattedPreEscapedKey,
                        // with no format string and includeEmptyValue false. Reading
                        // per_page.Value cannot throw here, because the null check just above has
                        // already passed.
                        ____queryStringBuilder.AddFormattedPreEscapedKey("per_page", per_page.Value, formatValue: null, includeEmptyValue: false);
                    }
                    else
                    {
                        // Otherwise the nullable value is formatted by FormatUrlParameter, using
                        // the per_page attribute provider field for this method and the type int?.
                        // The resulting string is appended with additionalEncoding set to false.
                        ____queryStringBuilder.AddPreEscapedKey("per_page", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings,per_page, ______per_pageAttributeProvider, typeof(int?)), additionalEncoding: false);
                        
                    }
                }
                // Only null is skipped. An empty string is not null, so it still reaches the
                // builder.
                if (cursor is not null)
                {
                    // In default mode the cursor string is passed on unchanged. Otherwise
                    // FormatUrlParameter formats it with the cursor attribute provider field. In
                    // both cases additionalEncoding is false.
                    ____queryStringBuilder.AddPreEscapedKey("cursor", ____usesDefaultUrlParameterFormatting ? cursor : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, cursor, ______cursorAttributeProvider, typeof(string)), additionalEncoding: false);
                    
                }
                // Build runs only after both optional keys have been considered, so any query key
                // added after this point would never reach the URI.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____queryStringBuilder.Build(), ____requestSettings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetEventsPageAsync");
                // The recorded template is the bare path without any query part, even when
                // per_page or cursor were appended to the actual URI.
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/leadretrieval/events");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { per_page, cursor });
                }
                // default is passed as the cancellation token because this method takes none, so a
                // caller cannot cancel this request through this method.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EventResponse>, global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EventResponse>>(
                Client, ____requestMessage, ____requestSettings, false, true, false, default);
            }

            /// <summary>
            /// GETs a single event by its integer id and returns the deserialized event; no body is
            /// sent and no cancellation token is taken.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.EventResponse> GetEventAsync(int eventId)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // Here the span is (26, 35). "/api/leadretrieval/events/" is 26 characters, which
                // puts "{" at index 26, and "{eventId}" is 9 characters, so the span ends just
                // before index 35.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/leadretrieval/events/{eventId}", ____requestSettings.AllowUnmatchedRouteParameters, (26, 35), eventId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/events/{eventId}", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((26, 35), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, eventId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), ____requestSettings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetEventAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/events/{eventId}");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { eventId });
                }
                // As in the other GETs, the sixth argument is false and default is passed as the
                // token.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EventResponse, global::ZaltaNix.Models.Responses.EventResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, false, default);
            }

            /// <summary>
            /// Combines a route value with optional query values. eventId is substituted into the
            /// path first, and that filled path becomes the base for the query string builder.
            /// per_page and cursor are then added under the same null rules as in
            /// GetEventsPageAsync.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.AttendeeResponse>> GetAttendeesPageAsync(int eventId, int? per_page, string cursor)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // The same (26, 35) span applies, because this template begins with the same
                // "/api/leadretrieval/events/" prefix. The path is filled before any query key
                // exists, so the span indices always refer to the template alone.
                var ____queryStringBuilder = new global::Refit.GeneratedQueryStringBuilder(____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/leadretrieval/events/{eventId}/attendees", ____requestSettings.AllowUnmatchedRouteParameters, (26, 35), eventId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/events/{eventId}/attendees", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((26, 35), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, eventId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), flattenQueryParameters: false);
                if (per_page is not null)
                {
                    if (____usesDefaultUrlParameterFormatting)
                    {
                        // Same default-mode rule as the event page call: the raw int is added with
                        // no format string and includeEmptyValue set to false.
                        ____queryStringBuilder.AddFormattedPreEscapedKey("per_page", per_page.Value, formatValue: null, includeEmptyValue: false);
                    }
                    else
                    {
                        // This method formats with its own attribute provider fields, the ones
                        // ending in 0, which are separate from the ones GetEventsPageAsync uses.
                        ____queryStringBuilder.AddPreEscapedKey("per_page", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings,per_page, ______per_pageAttributeProvider0, typeof(int?)), additionalEncoding: false);
                        
                    }
                }
                if (cursor is not null)
                {
                    // The cursor is handled as in GetEventsPageAsync, but with this method's own
                    // cursor attribute provider field when formatting is not the default.
                    ____queryStringBuilder.AddPreEscapedKey("cursor", ____usesDefaultUrlParameterFormatting ? cursor : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, cursor, ______cursorAttributeProvider0, typeof(string)), additionalEncoding: false);
                    
                }
                // The base path already holds eventId, so Build yields that path plus any query,
                // and BuildRelativeUri resolves the result against Client.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____queryStringBuilder.Build(), ____requestSettings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetAttendeesPageAsync");
                // The stored template keeps {eventId} unfilled and has no query part.
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/events/{eventId}/attendees");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { eventId, per_page, cursor });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.AttendeeResponse>, global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.AttendeeResponse>>(
                Client, ____requestMessage, ____requestSettings, false, true, false, default);
            }

            /// <summary>
            /// POSTs an attendee request to an event's attendees path, the same template
            /// GetAttendeesPageAsync reads from, and returns the deserialized attendee. No
            /// cancellation token is taken, so default reaches the send.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.AttendeeResponse> CreateAttendeeAsync(int eventId, global::ZaltaNix.Models.Requests.AttendeeRequest request)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // {eventId} again occupies (26, 35), since the prefix up to the placeholder
                // matches the other event templates.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/leadretrieval/events/{eventId}/attendees", ____requestSettings.AllowUnmatchedRouteParameters, (26, 35), eventId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/events/{eventId}/attendees", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((26, 35), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, eventId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), ____requestSettings.UrlResolution))
                {
                    // The body is built and wrapped the same way as in the other POST methods:
                    // default serialization, the inverse of Buffered as the fourth argument, and
                    // no compression.
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.AttendeeRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "CreateAttendeeAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/events/{eventId}/attendees");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    // Only eventId and request are captured, because this method has no token
                    // parameter.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { eventId, request });
                }
                // As in every POST that reads a response, the sixth argument is Buffered.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.AttendeeResponse, global::ZaltaNix.Models.Responses.AttendeeResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, ____requestSettings.Buffered, default);
            }

            /// <summary>
            /// POSTs a badge scan request to an event's scan path and returns the attendee response
            /// the server sends back.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.AttendeeResponse> ScanBadgeAsync(int eventId, global::ZaltaNix.Models.Requests.BadgeScanRequest request)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // The scan template shares the "/api/leadretrieval/events/" prefix, so (26, 35)
                // marks {eventId} here too; only the "/scan" text after index 35 differs.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/leadretrieval/events/{eventId}/scan", ____requestSettings.AllowUnmatchedRouteParameters, (26, 35), eventId) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/events/{eventId}/scan", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((26, 35), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, eventId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))) })), ____requestSettings.UrlResolution))
                {
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.BadgeScanRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "ScanBadgeAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/events/{eventId}/scan");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { eventId, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.AttendeeResponse, global::ZaltaNix.Models.Responses.AttendeeResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, ____requestSettings.Buffered, default);
            }

            /// <summary>
            /// PUTs an attendee request to the path for one attendee, identified by a string id,
            /// and returns the updated attendee.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.AttendeeResponse> UpdateAttendeeAsync(string attendeeId, global::ZaltaNix.Models.Requests.AttendeeRequest request)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // A string route value has no typed overload, so the span array is always built
                // and only the value inside it changes: the raw attendeeId in default mode, or the
                // FormatUrlParameter result otherwise. The span (29, 41) follows from
                // "/api/leadretrieval/attendees/" being 29 characters long and "{attendeeId}"
                // being 12.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/attendees/{attendeeId}", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((29, 41), ____usesDefaultUrlParameterFormatting ? attendeeId : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, attendeeId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))) })), ____requestSettings.UrlResolution))
                {
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.AttendeeRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateAttendeeAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/attendees/{attendeeId}");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    // Captured in parameter order as attendeeId, then request.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { attendeeId, request });
                }
                // Buffered is the sixth argument, matching the other methods that send a body.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.AttendeeResponse, global::ZaltaNix.Models.Responses.AttendeeResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, ____requestSettings.Buffered, default);
            }

            /// <summary>
            /// Sends a DELETE with no body to the same attendee path that UpdateAttendeeAsync uses,
            /// and returns a Task that carries no response value.
            /// </summary>
            public global::System.Threading.Tasks.Task DeleteAttendeeAsync(string attendeeId)
            {
                var ____requestSettings = _settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____requestSettings);
                // Uses the same (29, 41) span and the same choice between the raw and the
                // formatted attendeeId as the update call.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/leadretrieval/attendees/{attendeeId}", ____requestSettings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<(global::System.ValueTuple<int, int>, string)>(new (global::System.ValueTuple<int, int>, string)[] { ((29, 41), ____usesDefaultUrlParameterFormatting ? attendeeId : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____requestSettings, attendeeId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))) })), ____requestSettings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteAttendeeAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/leadretrieval/attendees/{attendeeId}");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { attendeeId });
                }
                // SendVoidAsync is used because no result is returned. Its fourth argument is
                // fixed as false here, while QuickShareAsync and PostDeviceEventAsync, which send
                // a body, pass Buffered in that position.
                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(
                Client, ____requestMessage, ____requestSettings, false, default);
            }

            /// <summary>
            /// POSTs a shared link request to a fixed path and returns the shared link response.
            /// With no route or query values, the method never reads the default-formatting flag.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.SharedLinkResponse> CreateSharedLinkAsync(global::ZaltaNix.Models.Requests.SharedLinkRequest request)
            {
                var ____requestSettings = _settings;
                // The literal path goes straight to BuildRelativeUri because nothing in it needs
                // substituting.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/shared-links", ____requestSettings.UrlResolution))
                {
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.SharedLinkRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "CreateSharedLinkAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/shared-links");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { request });
                }
                // Buffered is again the sixth argument, and default is passed as the token, since
                // none is taken.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.SharedLinkResponse, global::ZaltaNix.Models.Responses.SharedLinkResponse>(
                Client, ____requestMessage, ____requestSettings, false, true, ____requestSettings.Buffered, default);
            }

            /// <summary>
            /// POSTs a quick share request to a fixed path, and the returned Task completes without
            /// a response value.
            /// </summary>
            public global::System.Threading.Tasks.Task QuickShareAsync(global::ZaltaNix.Models.Requests.QuickShareRequest request)
            {
                var ____requestSettings = _settings;
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/presentations/quick-share", ____requestSettings.UrlResolution))
                {
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.QuickShareRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "QuickShareAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/quick-share");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { request });
                }
                // Buffered is passed as the fourth argument, the same setting whose inverse went
                // to CreateBodyContent above.
                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(
                Client, ____requestMessage, ____requestSettings, ____requestSettings.Buffered, default);
            }

            /// <summary>
            /// POSTs a device event request to a fixed path, sending the body and returning a Task
            /// that carries no result value.
            /// </summary>
            public global::System.Threading.Tasks.Task PostDeviceEventAsync(global::ZaltaNix.Models.Requests.DeviceEventRequest request)
            {
                var ____requestSettings = _settings;
                // This path, "/api/app/events", and the path GetEventsPageAsync reads,
                // "/api/app/leadretrieval/events", share only the "/api/app/" prefix.
                var ____requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/app/events", ____requestSettings.UrlResolution))
                {
                    Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(
                    global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::ZaltaNix.Models.Requests.DeviceEventRequest>(____requestSettings, request, global::Refit.BodySerializationMethod.Default, !____requestSettings.Buffered), ____requestSettings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal)
                }
                ;
                // Accept asks for JSON even though this method hands no response value back to its
                // caller.
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____requestMessage, "Accept", "application/json", ____requestSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____requestMessage, ____requestSettings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "PostDeviceEventAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/events");
                if (____requestSettings.CaptureMethodArguments == true)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty(____requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { request });
                }
                // As in QuickShareAsync, the send takes Buffered and default is passed as the
                // token.
                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(
                Client, ____requestMessage, ____requestSettings, ____requestSettings.Buffered, default);
            }
        }
    }
}
#pragma warning restore
