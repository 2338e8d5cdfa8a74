#pragma warning disable 1591

namespace Refit.Implementation {
    using System;

    internal static partial class GeneratedZaltaNix
    {
        /// <inheritdoc cref="global::ZaltaNix.Contracts.Api.IZaltaNixApi" />
        private sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PresentationResponse> GetPresentationAsync(int id) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/presentations/{{id}}", ____settings.AllowUnmatchedRouteParameters, ((19, 23), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "GetPresentationAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/{id}");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                    }
                    return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationResponse, global::ZaltaNix.Models.Responses.PresentationResponse>(this.Client, ____formattedRequest, ____settings, false, true, false);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/presentations/{{id}}", ____settings.AllowUnmatchedRouteParameters, (19, 23), id), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetPresentationAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationResponse, global::ZaltaNix.Models.Responses.PresentationResponse>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>> GetPresentationFilesAsync(int id) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/presentations/{{id}}/files", ____settings.AllowUnmatchedRouteParameters, ((19, 23), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "GetPresentationFilesAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/{id}/files");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                    }
                    return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>>(this.Client, ____formattedRequest, ____settings, false, true, false);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/presentations/{{id}}/files", ____settings.AllowUnmatchedRouteParameters, (19, 23), id), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetPresentationFilesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/{id}/files");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>> SyncPresentationFilesAsync(global::ZaltaNix.Models.Requests.SyncFilesRequest request) {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/presentation-files", ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "SyncPresentationFilesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentation-files");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationFileResponse>>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.FolderResponse>> GetFoldersAsync() {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, $"/api/app/folders", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetFoldersAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/folders");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, global::System.Array.Empty<object?>());
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.FolderResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.FolderResponse>>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.FolderResponse> CreateFolderAsync(global::ZaltaNix.Models.Requests.FolderRequest request) {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/folders", ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "CreateFolderAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/folders");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.FolderResponse, global::ZaltaNix.Models.Responses.FolderResponse>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.FolderResponse> UpdateFolderAsync(int id, global::ZaltaNix.Models.Requests.FolderRequest request) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/folders/{{id}}", ____settings.AllowUnmatchedRouteParameters, ((13, 17), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    ____formattedRequest.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                    ____formattedRequest.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____formattedRequest.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateFolderAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/folders/{id}");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                    }
                    return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.FolderResponse, global::ZaltaNix.Models.Responses.FolderResponse>(this.Client, ____formattedRequest, ____settings, false, true, ____settings.Buffered);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/folders/{{id}}", ____settings.AllowUnmatchedRouteParameters, (13, 17), id), ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateFolderAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/folders/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.FolderResponse, global::ZaltaNix.Models.Responses.FolderResponse>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task DeleteFolderAsync(int id) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/folders/{{id}}", ____settings.AllowUnmatchedRouteParameters, ((13, 17), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteFolderAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/folders/{id}");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                    }
                    return global::Refit.GeneratedRequestRunner.SendVoidAsync(this.Client, ____formattedRequest, ____settings, false);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/folders/{{id}}", ____settings.AllowUnmatchedRouteParameters, (13, 17), id), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteFolderAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/folders/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(this.Client, ____request, ____settings, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.LabelResponse>> GetLabelsAsync() {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, $"/api/app/labels", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetLabelsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/labels");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, global::System.Array.Empty<object?>());
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.LabelResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.LabelResponse>>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.LabelShowEnvelope> GetLabelAsync(int id) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/app/labels/{{id}}", ____settings.AllowUnmatchedRouteParameters, ((16, 20), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "GetLabelAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/labels/{id}");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                    }
                    return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LabelShowEnvelope, global::ZaltaNix.Models.Responses.LabelShowEnvelope>(this.Client, ____formattedRequest, ____settings, false, true, false);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/app/labels/{{id}}", ____settings.AllowUnmatchedRouteParameters, (16, 20), id), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetLabelAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/app/labels/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LabelShowEnvelope, global::ZaltaNix.Models.Responses.LabelShowEnvelope>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse>> GetBookmarksAsync() {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, $"/api/bookmarks", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "GetBookmarksAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/bookmarks");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, global::System.Array.Empty<object?>());
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse>, global::System.Collections.Generic.List<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse>>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse> ToggleBookmarkAsync(int presentationId) {
                var ____settings = _settings;
                if (!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings))
                {
                    var _spanPath = global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/bookmarks/presentations/{{presentationId}}/toggle", ____settings.AllowUnmatchedRouteParameters, ((29, 45), global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, presentationId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                    var ____formattedRequest = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, _spanPath, ____settings.UrlResolution));
                    global::Refit.GeneratedRequestRunner.SetHeader(____formattedRequest, "Accept", "application/json", ____settings.ValidateHeaders);

                    global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____formattedRequest, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodName, "ToggleBookmarkAsync");
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/bookmarks/presentations/{presentationId}/toggle");
                    if (____settings.CaptureMethodArguments)
                    {
                        global::Refit.GeneratedRequestRunner.AddRequestProperty(____formattedRequest, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { presentationId });
                    }
                    return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse, global::ZaltaNix.Models.Responses.PresentationBookmarkResponse>(this.Client, ____formattedRequest, ____settings, false, true, false);
                }

                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath($"/api/bookmarks/presentations/{{presentationId}}/toggle", ____settings.AllowUnmatchedRouteParameters, (29, 45), presentationId), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "ToggleBookmarkAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/bookmarks/presentations/{presentationId}/toggle");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { presentationId });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationBookmarkResponse, global::ZaltaNix.Models.Responses.PresentationBookmarkResponse>(this.Client, ____request, ____settings, false, true, false);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PresentationSearchPage> SearchPresentationsAsync(global::ZaltaNix.Models.Requests.SearchRequest request) {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/presentations/search", ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "X-ML-Search-Source", "windows", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "SearchPresentationsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/search");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationSearchPage, global::ZaltaNix.Models.Responses.PresentationSearchPage>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse> PostPresentationSearchEventsBatchAsync(global::ZaltaNix.Models.Requests.PresentationSearchEventsBatchRequest request) {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/presentations/search/events/batch", ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "PostPresentationSearchEventsBatchAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/search/events/batch");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse, global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse> PostPresentationSearchOpensBatchAsync(global::ZaltaNix.Models.Requests.PresentationSearchOpensBatchRequest request) {
                var ____settings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/presentations/search/opens/batch", ____settings.UrlResolution));
                ____request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(____settings, request, global::Refit.BodySerializationMethod.Default, !____settings.Buffered);
                ____request.Content = global::Refit.GeneratedRequestRunner.CompressBodyContent(____request.Content, ____settings, global::Refit.RequestCompression.Unspecified, global::System.IO.Compression.CompressionLevel.Optimal);
                global::Refit.GeneratedRequestRunner.SetHeader(____request, "Accept", "application/json", ____settings.ValidateHeaders);

                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodName, "PostPresentationSearchOpensBatchAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/presentations/search/opens/batch");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse, global::ZaltaNix.Models.Responses.PresentationSearchBatchResponse>(this.Client, ____request, ____settings, false, true, ____settings.Buffered);
            }
        }
    }
}
#pragma warning restore 1591
