/*
 * Turns each method of the contacts API interface into one HTTP call over the shared Client and
 * _settings. Each method builds an HttpRequestMessage from its arguments: a fixed path, an {id}
 * route segment, query keys, or a JSON body serialized through the settings. It then sets an
 * Accept header, attaches configured options and metadata properties, and passes the message to
 * GeneratedRequestRunner.SendAsync or SendVoidAsync. The methods share no mutable state and need
 * no call order; each reads _settings once at the start and uses that same reference for every
 * step of its request.
 */
#pragma warning disable
#nullable enable
namespace Refit.Implementation
{
    internal static partial class GeneratedZaltaNix
    {
        private sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <summary>
            /// Sends GET /api/user-contacts with four query keys, always in the order min,
            /// start_at, chunk, use_cursor. Every key is appended on every call because none of the
            /// four parameters is nullable. For example, min=1, start_at=0.5, chunk=50,
            /// use_cursor=1 yields a relative URI of the form
            /// /api/user-contacts?min=…&amp;start_at=…&amp;chunk=…&amp;use_cursor=…, with the text
            /// of each value chosen by the active formatter.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactsCursorResponse?> GetUserContactsAsync(int min, double start_at, int chunk, int use_cursor)
            {
                // Settings are read into a local once, so the formatting choice, Accept
                // validation, option copying, argument capture and send all see the same settings
                // object even if the field is reassigned during the call.
                var ____settings = this._settings;
                // This check is made once and reused by all four parameter branches below, so
                // every key in one URI is formatted the same way, never some by default and some
                // by the custom formatter.
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // The builder starts from the bare path and collects keys in the order they are
                // added below. Reordering the four blocks changes the order of keys in the final
                // query string.
                global::Refit.Implementation.GeneratedQueryStringBuilder ____queryBuilder = new global::Refit.Implementation.GeneratedQueryStringBuilder("/api/user-contacts", false);
                // In the default branch, the value is passed typed as int to the builder, so no
                // custom URL formatter or attribute lookup is involved.
                if (____usesDefaultUrlParameterFormatting)
                {
                    ____queryBuilder.AddFormattedPreEscapedKey<int>("min", min, null, false);
                }
                else
                {
                    // With custom formatting, the formatter from settings turns the value into
                    // text first, using the static ______minAttributeProvider field so it can see
                    // attributes tied to this parameter. The result is then added as a pre-escaped
                    // key.
                    ____queryBuilder.AddPreEscapedKey("min", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, min, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______minAttributeProvider, typeof(int)), false);
                }
                if (____usesDefaultUrlParameterFormatting)
                {
                    // start_at is a plain double here, so it is always added, even when it is 0.
                    ____queryBuilder.AddFormattedPreEscapedKey<double>("start_at", start_at, null, false);
                }
                else
                {
                    // Uses ______start_atAttributeProvider, which is a different field from the
                    // ______start_atAttributeProvider0 used by the batch-cursors method, although
                    // both parameters are named start_at.
                    ____queryBuilder.AddPreEscapedKey("start_at", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, start_at, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______start_atAttributeProvider, typeof(double)), false);
                }
                if (____usesDefaultUrlParameterFormatting)
                {
                    ____queryBuilder.AddFormattedPreEscapedKey<int>("chunk", chunk, null, false);
                }
                else
                {
                    ____queryBuilder.AddPreEscapedKey("chunk", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, chunk, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______chunkAttributeProvider, typeof(int)), false);
                }
                if (____usesDefaultUrlParameterFormatting)
                {
                    // use_cursor is an int, not a bool, so the caller's integer is what gets
                    // formatted onto the query, for example 0 or 1.
                    ____queryBuilder.AddFormattedPreEscapedKey<int>("use_cursor", use_cursor, null, false);
                }
                else
                {
                    ____queryBuilder.AddPreEscapedKey("use_cursor", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, use_cursor, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______use_cursorAttributeProvider, typeof(int)), false);
                }
                // Build is called only after all keys are added; a key added after this line would
                // not appear in the URI. BuildRelativeUri receives Client and the UrlResolution
                // setting together with the path and query text.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder.Build(), ____settings.UrlResolution));
                // Each request, including DELETE and the raw-response call, asks for JSON. The
                // ValidateHeaders setting is passed along to control how SetHeader treats the
                // value.
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                // Options from settings are attached using the interface type as the key. Handlers
                // further down the pipeline can therefore tell which API interface produced the
                // message.
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                // The method name is stored as a literal string, so renaming the interface method
                // without updating this text would leave handlers seeing the old name.
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserContactsAsync");
                // The template is the raw path with no query and no substituted values. Handlers
                // therefore see the same value for every call to this method, whatever arguments
                // were passed.
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contacts");
                // Arguments are only boxed into an array when CaptureMethodArguments is on, so the
                // default path allocates no extra array.
                if (____settings.CaptureMethodArguments)
                {
                    // The array order matches the method signature (min, start_at, chunk,
                    // use_cursor). Code reading MethodArguments by position depends on that order.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { min, start_at, chunk, use_cursor });
                }
                // Passes CancellationToken.None because the method takes no token, so callers
                // cannot cancel this request through this call. There is no body, so the last flag
                // is a fixed false rather than settings.Buffered.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactsCursorResponse?, global::ZaltaNix.Models.Responses.UserContactsCursorResponse?>(Client, ____request, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/user-contacts/batch-cursors with chunk_size always present and
            /// start_at only when it has a value. For example, chunk_size=100 with start_at=null
            /// sends only the chunk_size key, while start_at=2.5 adds a second key after it.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactsBatchCursorsResponse?> GetUserContactsBatchCursorsAsync(int chunk_size, double? start_at)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                global::Refit.Implementation.GeneratedQueryStringBuilder ____queryBuilder = new global::Refit.Implementation.GeneratedQueryStringBuilder("/api/user-contacts/batch-cursors", false);
                if (____usesDefaultUrlParameterFormatting)
                {
                    ____queryBuilder.AddFormattedPreEscapedKey<int>("chunk_size", chunk_size, null, false);
                }
                else
                {
                    ____queryBuilder.AddPreEscapedKey("chunk_size", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, chunk_size, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______chunk_sizeAttributeProvider, typeof(int)), false);
                }
                // A null start_at is skipped entirely: no key and no empty value is written to the
                // query.
                if (start_at != null)
                {
                    if (____usesDefaultUrlParameterFormatting)
                    {
                        // Inside the null check, .Value is guaranteed to succeed, and the
                        // unwrapped double goes to the typed default formatter.
                        ____queryBuilder.AddFormattedPreEscapedKey<double>("start_at", start_at.Value, null, false);
                    }
                    else
                    {
                        // The custom-formatter branch passes the nullable value itself, declared
                        // as typeof(double?), and uses its own provider field,
                        // ______start_atAttributeProvider0. It reaches this line only when the
                        // value is non-null.
                        ____queryBuilder.AddPreEscapedKey("start_at", global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, start_at, global::Refit.Implementation.GeneratedZaltaNix.ZaltaNixContractsApiIZaltaNixApi.______start_atAttributeProvider0, typeof(double?)), false);
                    }
                }
                // The query builder is finished here. On the null path for start_at, it holds only
                // the chunk_size key.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder.Build(), ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserContactsBatchCursorsAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contacts/batch-cursors");
                if (____settings.CaptureMethodArguments)
                {
                    // The captured array keeps start_at as the caller passed it, so a null
                    // start_at is stored as null here even though it was left out of the URI.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { chunk_size, start_at });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactsBatchCursorsResponse?, global::ZaltaNix.Models.Responses.UserContactsBatchCursorsResponse?>(Client, ____request, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends POST /api/user-contacts/search with the request object serialized as the body,
            /// and reads back a list of contacts.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactResponse>> SearchUserContactsAsync(global::ZaltaNix.Models.Requests.UserContactSearchRequest request)
            {
                var ____settings = this._settings;
                // The path is a constant with no route or query parameters, so no formatting check
                // or query builder is needed before creating the message.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user-contacts/search", ____settings.UrlResolution));
                // The body is built from settings using the default serialization method. The last
                // argument is the inverse of Buffered, so streaming and buffering are never
                // requested together.
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                // The body is passed through CompressBodyContent with RequestCompression.None and
                // CompressionLevel.Optimal. The returned content replaces the original, so any
                // later step must read Content again rather than keep the earlier reference.
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "SearchUserContactsAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contacts/search");
                if (____settings.CaptureMethodArguments)
                {
                    // Only the request object is captured, because this method takes no other
                    // parameters.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                // Because this method has a body, the final flag follows settings.Buffered. This
                // matches the choice made when the body content was created above.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactResponse>>(Client, ____request, ____settings, false, true, ____settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends POST /api/user-contacts/get-or-create with a serialized request and returns a
            /// single contact. It follows the same body, compression and buffering steps as the
            /// search call.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactResponse> GetOrCreateUserContactAsync(global::ZaltaNix.Models.Requests.UserContactGetOrCreateRequest request)
            {
                var ____settings = this._settings;
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user-contacts/get-or-create", ____settings.UrlResolution));
                // The same inverse-of-Buffered rule applies here, so this method and the send
                // below agree on buffering.
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetOrCreateUserContactAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contacts/get-or-create");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                // The result type is non-nullable, unlike the two cursor methods.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactResponse, global::ZaltaNix.Models.Responses.UserContactResponse>(Client, ____request, ____settings, false, true, ____settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends POST /api/user-contacts with a UserContactRequest body. It shares its path
            /// with the GET in GetUserContactsAsync and differs only in HTTP method and the
            /// presence of a body.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactResponse> CreateUserContactAsync(global::ZaltaNix.Models.Requests.UserContactRequest request)
            {
                var ____settings = this._settings;
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user-contacts", ____settings.UrlResolution));
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CreateUserContactAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contacts");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                // Body buffering again follows settings.Buffered. No token is passed, so the send
                // uses CancellationToken.None.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactResponse, global::ZaltaNix.Models.Responses.UserContactResponse>(Client, ____request, ____settings, false, true, ____settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/user/user-contacts/{id}, with id substituted into the path rather
            /// than the query.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactResponse> GetUserContactAsync(int id)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // (24, 28) marks where {id} sits in the template: "/api/user/user-contacts/" is 24
                // characters long, so the placeholder spans index 24 up to 28. With default
                // formatting, id goes in typed. Otherwise it is formatted first, using the Empty
                // attribute provider. AllowUnmatchedRouteParameters is passed along in both
                // branches.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, (24, 28), id) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, [((24, 28), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]), ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserContactAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/user-contacts/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    // The captured array is typed object?[], unlike the object[] used by the
                    // query-based methods. Both are stored under the same object[]? property.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { id });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactResponse, global::ZaltaNix.Models.Responses.UserContactResponse>(Client, ____request, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends PUT /api/user/user-contacts/{id} with a UserContactRequest body. The path is
            /// resolved before the body is created, so formatting id and serializing the request
            /// are independent steps.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactResponse> UpdateUserContactAsync(int id, global::ZaltaNix.Models.Requests.UserContactRequest request)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // Uses the same (24, 28) span as the GET, because the template string is
                // identical. If the template changes, the span must change with it.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, (24, 28), id) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, [((24, 28), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]), ____settings.UrlResolution));
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateUserContactAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/user-contacts/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    // The captured order is id and then request, which matches the signature.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { id, request });
                }
                // Only this method and the other body-carrying methods pass settings.Buffered as
                // the last flag; the GET for the same path passes false.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactResponse, global::ZaltaNix.Models.Responses.UserContactResponse>(Client, ____request, ____settings, false, true, ____settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends DELETE /api/user/user-contacts/{id} and completes without a result value.
            /// </summary>
            public global::System.Threading.Tasks.Task DeleteUserContactAsync(int id)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // The route substitution is identical to the GET and PUT on this path, including
                // the (24, 28) span.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, (24, 28), id) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/user/user-contacts/{id}", ____settings.AllowUnmatchedRouteParameters, [((24, 28), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]), ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteUserContactAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/user-contacts/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { id });
                }
                // SendVoidAsync is used because there is no result type to deserialize. It takes
                // one flag fewer than SendAsync, and no token is available here.
                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, ____request, ____settings, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/contact-salutations and returns the HttpResponseMessage itself
            /// instead of a deserialized model.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> GetContactSalutationsAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                var ____settings = this._settings;
                // This method has no parameters that reach the URI, so the path is used as-is.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/contact-salutations", ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetContactSalutationsAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/contact-salutations");
                if (____settings.CaptureMethodArguments)
                {
                    // The cancellation token is the only argument, so it is what gets captured
                    // when capture is on.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { cancellationToken });
                }
                // The caller's token is passed through, so cancelling it cancels this request.
                // This is the only SendAsync call in the class whose second flag is false; all the
                // others pass true there.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::System.Net.Http.HttpResponseMessage, global::System.Net.Http.HttpResponseMessage>(Client, ____request, ____settings, false, false, false, cancellationToken);
            }

            /// <summary>
            /// Sends GET /api/user/user-contact-search-filters to list filters. This path includes
            /// a /user segment, while the create, update and delete filter calls below use
            /// /api/user-contact-search-filters without it.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse>> GetUserContactSearchFiltersAsync(global::System.Threading.CancellationToken cancellationToken)
            {
                var ____settings = this._settings;
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user/user-contact-search-filters", ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserContactSearchFiltersAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user/user-contact-search-filters");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { cancellationToken });
                }
                // The caller's token is passed through. There is no body, so the last flag is a
                // fixed false.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse>>(Client, ____request, ____settings, false, true, false, cancellationToken);
            }

            /// <summary>
            /// Sends POST /api/user-contact-search-filters with a
            /// UserContactSearchFilterWriteRequest body, and returns the resulting filter.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse> CreateUserContactSearchFilterAsync(global::ZaltaNix.Models.Requests.UserContactSearchFilterWriteRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ____settings = this._settings;
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user-contact-search-filters", ____settings.UrlResolution));
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CreateUserContactSearchFilterAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contact-search-filters");
                if (____settings.CaptureMethodArguments)
                {
                    // Both the body object and the token are captured, in signature order.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request, cancellationToken });
                }
                // Both buffering and cancellation come from the caller here: settings.Buffered for
                // the body and the token from the parameter.
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse, global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse>(Client, ____request, ____settings, false, true, ____settings.Buffered, cancellationToken);
            }

            /// <summary>
            /// Sends PUT /api/user-contact-search-filters/{id} with a write request body,
            /// cancellable by the caller's token.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse> UpdateUserContactSearchFilterAsync(int id, global::ZaltaNix.Models.Requests.UserContactSearchFilterWriteRequest request, global::System.Threading.CancellationToken cancellationToken)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // (33, 37) marks {id} in this template: "/api/user-contact-search-filters/" is 33
                // characters, so the placeholder starts at 33 and ends before 37. This span must
                // be updated whenever the template text changes.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/user-contact-search-filters/{id}", ____settings.AllowUnmatchedRouteParameters, (33, 37), id) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/user-contact-search-filters/{id}", ____settings.AllowUnmatchedRouteParameters, [((33, 37), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]), ____settings.UrlResolution));
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.None, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateUserContactSearchFilterAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contact-search-filters/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    // The captured order is id, request, then cancellationToken, matching the
                    // parameter order.
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { id, request, cancellationToken });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse, global::ZaltaNix.Models.Responses.UserContactSearchFilterResponse>(Client, ____request, ____settings, false, true, ____settings.Buffered, cancellationToken);
            }

            /// <summary>
            /// Sends DELETE /api/user-contact-search-filters/{id} and completes with no result,
            /// with cancellation taken from the caller's token.
            /// </summary>
            public global::System.Threading.Tasks.Task DeleteUserContactSearchFilterAsync(int id, global::System.Threading.CancellationToken cancellationToken)
            {
                var ____settings = this._settings;
                var ____usesDefaultUrlParameterFormatting = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                // Uses the same template and (33, 37) span as the update call, so both always
                // resolve to the same resource path for a given id.
                global::System.Net.Http.HttpRequestMessage ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, ____usesDefaultUrlParameterFormatting ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/user-contact-search-filters/{id}", ____settings.AllowUnmatchedRouteParameters, (33, 37), id) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/user-contact-search-filters/{id}", ____settings.AllowUnmatchedRouteParameters, [((33, 37), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]), ____settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteUserContactSearchFilterAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/user-contact-search-filters/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]?>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object?[] { id, cancellationToken });
                }
                // Unlike DeleteUserContactAsync, this void send receives the caller's token
                // instead of CancellationToken.None.
                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, ____request, ____settings, false, cancellationToken);
            }
        }
    }
}
#pragma warning restore
