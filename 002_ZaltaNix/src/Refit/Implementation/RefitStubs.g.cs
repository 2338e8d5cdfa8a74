using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using global::Refit;

namespace Refit.Implementation {
    static partial class GeneratedZaltaNix
    {
        sealed partial class ZaltaNixContractsApiIZaltaNixApi : global::ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            public Task<global::ZaltaNix.Models.Responses.CrmObjectResponse> GetCrmObjectAsync (string crmProvider, string @object, string objectId)
            {
                var __useDefaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings);

                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL by substituting the route parameters.
                Span<(ValueTuple<int, int>, string)> routeReplacements = [((5, 18), __useDefaultFormatting ? crmProvider : GeneratedRequestRunner.FormatUrlParameter(_settings, crmProvider, GeneratedParameterAttributeProvider.Empty, typeof(string))), ((27, 35), __useDefaultFormatting ? @object : GeneratedRequestRunner.FormatUrlParameter(_settings, @object, GeneratedParameterAttributeProvider.Empty, typeof(string))), ((36, 46), __useDefaultFormatting ? objectId : GeneratedRequestRunner.FormatUrlParameter(_settings, objectId, GeneratedParameterAttributeProvider.Empty, typeof(string)))];
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/{crmProvider}/objects/{object}/{objectId}", _settings.AllowUnmatchedRouteParameters, routeReplacements), _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetCrmObjectAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/{crmProvider}/objects/{object}/{objectId}");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { crmProvider, @object, objectId });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.CrmObjectResponse, global::ZaltaNix.Models.Responses.CrmObjectResponse>(Client, __rm, _settings, false, true, false, default);
            }

            public Task<List<global::ZaltaNix.Models.Responses.OAuthTokenResponse>> GetOAuthTokensAsync (CancellationToken cancellationToken)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user/oauth-tokens", _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetOAuthTokensAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/user/oauth-tokens");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { cancellationToken });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<List<global::ZaltaNix.Models.Responses.OAuthTokenResponse>, List<global::ZaltaNix.Models.Responses.OAuthTokenResponse>>(Client, __rm, _settings, false, true, false, cancellationToken);
            }

            public Task<List<global::ZaltaNix.Models.Responses.ProductResponse>> GetProductsAsync (string include)
            {
                var __useDefaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings);

                // Build the relative URL using the generated segment layout and append the query string.
                var ____queryBuilder1 = new GeneratedQueryStringBuilder("/api/products", false);

                if (include != null)
                {
                    ____queryBuilder1.AddPreEscapedKey("include", __useDefaultFormatting ? include : GeneratedRequestRunner.FormatUrlParameter(_settings, include, ______includeAttributeProvider0, typeof(string)), false);
                }

                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder1.Build(), _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetProductsAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/products");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { include });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<List<global::ZaltaNix.Models.Responses.ProductResponse>, List<global::ZaltaNix.Models.Responses.ProductResponse>>(Client, __rm, _settings, false, true, false, default);
            }

            public Task<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EmailListResponse>> GetEmailListsPageAsync (string cursor, int per_page)
            {
                var __useDefaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings);

                // Build the relative URL using the generated segment layout and append the query string.
                var ____queryBuilder2 = new GeneratedQueryStringBuilder("/api/user/mailcoach/email-lists", false);

                if (cursor != null)
                {
                    ____queryBuilder2.AddPreEscapedKey("cursor", __useDefaultFormatting ? cursor : GeneratedRequestRunner.FormatUrlParameter(_settings, cursor, ______cursorAttributeProvider1, typeof(string)), false);
                }

                if (__useDefaultFormatting)
                {
                    ____queryBuilder2.AddFormattedPreEscapedKey<int>("per_page", per_page, null, false);
                }
                else
                {
                    ____queryBuilder2.AddPreEscapedKey("per_page", GeneratedRequestRunner.FormatUrlParameter(_settings, per_page, ______per_pageAttributeProvider1, typeof(int)), false);
                }

                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder2.Build(), _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetEmailListsPageAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/user/mailcoach/email-lists");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { cursor, per_page });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EmailListResponse>, global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.EmailListResponse>>(Client, __rm, _settings, false, true, false, default);
            }

            public Task<global::ZaltaNix.Models.Responses.EmailListResponse> CreateEmailListAsync (global::ZaltaNix.Models.Responses.EmailListWriteRequest request)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/mailcoach/lists", _settings.UrlResolution));

                // Serialize the [Body] parameter.
                __rm.Content = GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);

                // Compress the content if the [Body(RequestCompression.*)] attribute is set
                __rm.Content = GeneratedRequestRunner.CompressBodyContent(__rm.Content, _settings, RequestCompression.None, CompressionLevel.Optimal);

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "CreateEmailListAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailListResponse, global::ZaltaNix.Models.Responses.EmailListResponse>(Client, __rm, _settings, false, true, _settings.Buffered, default);
            }

            public Task<global::ZaltaNix.Models.Responses.EmailListMergePreviewResponse> GetEmailListsMergePreviewAsync (IEnumerable<int> listIds)
            {
                var __useDefaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings);

                // Build the relative URL using the generated segment layout and append the query string.
                var ____queryBuilder3 = new GeneratedQueryStringBuilder("/api/mailcoach/lists/merge-preview", false);

                if (listIds != null)
                {
                    ____queryBuilder3.BeginCollection("list_ids[]", CollectionFormat.Multi, false);

                    foreach (var ____item in listIds)
                    {
                        if (__useDefaultFormatting)
                        {
                            ____queryBuilder3.AddCollectionValueFormatted<int>(____item);
                        }
                        else
                        {
                            ____queryBuilder3.AddCollectionValue(GeneratedRequestRunner.FormatUrlParameter(_settings, ____item, ______listIdsAttributeProvider, typeof(IEnumerable<int>)));
                        }
                    }
                    ____queryBuilder3.EndCollection();
                }

                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder3.Build(), _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetEmailListsMergePreviewAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/merge-preview");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listIds });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailListMergePreviewResponse, global::ZaltaNix.Models.Responses.EmailListMergePreviewResponse>(Client, __rm, _settings, false, true, false, default);
            }

            public Task<global::ZaltaNix.Models.Responses.EmailListResponse> GetEmailListAsync (int listId)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                if (!GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    Span<(ValueTuple<int, int>, string)> routeReplacements = [((21, 29), GeneratedRequestRunner.FormatUrlParameter(_settings, listId, GeneratedParameterAttributeProvider.Empty, typeof(int)))];
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, routeReplacements), _settings.UrlResolution));
                }
                else
                {
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, (21, 29), listId), _settings.UrlResolution));
                }

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetEmailListAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listId });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailListResponse, global::ZaltaNix.Models.Responses.EmailListResponse>(Client, __rm, _settings, false, true, false, default);
            }

            public Task<global::ZaltaNix.Models.Responses.EmailListResponse> UpdateEmailListAsync (int listId, global::ZaltaNix.Models.Responses.EmailListWriteRequest request)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                if (!GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    Span<(ValueTuple<int, int>, string)> routeReplacements = [((21, 29), GeneratedRequestRunner.FormatUrlParameter(_settings, listId, GeneratedParameterAttributeProvider.Empty, typeof(int)))];
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, routeReplacements), _settings.UrlResolution));
                }
                else
                {
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, (21, 29), listId), _settings.UrlResolution));
                }

                // Serialize the [Body] parameter.
                __rm.Content = GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);

                // Compress the content if the [Body(RequestCompression.*)] attribute is set
                __rm.Content = GeneratedRequestRunner.CompressBodyContent(__rm.Content, _settings, RequestCompression.None, CompressionLevel.Optimal);

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "UpdateEmailListAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listId, request });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailListResponse, global::ZaltaNix.Models.Responses.EmailListResponse>(Client, __rm, _settings, false, true, _settings.Buffered, default);
            }

            public Task DeleteEmailListAsync (int listId)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                if (!GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    Span<(ValueTuple<int, int>, string)> routeReplacements = [((21, 29), GeneratedRequestRunner.FormatUrlParameter(_settings, listId, GeneratedParameterAttributeProvider.Empty, typeof(int)))];
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, routeReplacements), _settings.UrlResolution));
                }
                else
                {
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}", _settings.AllowUnmatchedRouteParameters, (21, 29), listId), _settings.UrlResolution));
                }

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "DeleteEmailListAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listId });
                }


                // Send the request and return the task.
                return GeneratedRequestRunner.SendVoidAsync(Client, __rm, _settings, false, default);
            }

            public Task<global::ZaltaNix.Models.Responses.EmailListResponse> CopyEmailListAsync (int listId, global::ZaltaNix.Models.Responses.EmailListCopyRequest request)
            {
                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                if (!GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    Span<(ValueTuple<int, int>, string)> routeReplacements = [((21, 29), GeneratedRequestRunner.FormatUrlParameter(_settings, listId, GeneratedParameterAttributeProvider.Empty, typeof(int)))];
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/copy", _settings.AllowUnmatchedRouteParameters, routeReplacements), _settings.UrlResolution));
                }
                else
                {
                    __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/copy", _settings.AllowUnmatchedRouteParameters, (21, 29), listId), _settings.UrlResolution));
                }

                // Serialize the [Body] parameter.
                __rm.Content = GeneratedRequestRunner.CreateBodyContent(_settings, request, global::Refit.BodySerializationMethod.Default, !_settings.Buffered);

                // Compress the content if the [Body(RequestCompression.*)] attribute is set
                __rm.Content = GeneratedRequestRunner.CompressBodyContent(__rm.Content, _settings, RequestCompression.None, CompressionLevel.Optimal);

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "CopyEmailListAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}/copy");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listId, request });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.EmailListResponse, global::ZaltaNix.Models.Responses.EmailListResponse>(Client, __rm, _settings, false, true, _settings.Buffered, default);
            }

            public Task<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.MailcoachSubscriberResponse>> GetEmailListSubscribersPageAsync (int listId, string cursor, int per_page)
            {
                var __useDefaultFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings);

                // Build the relative URL using the generated segment layout and append the query string.
                var ____queryBuilder4 = default(GeneratedQueryStringBuilder);

                if (!__useDefaultFormatting)
                {
                    Span<(ValueTuple<int, int>, string)> routeReplacements = [((21, 29), GeneratedRequestRunner.FormatUrlParameter(_settings, listId, GeneratedParameterAttributeProvider.Empty, typeof(int)))];
                    ____queryBuilder4 = new GeneratedQueryStringBuilder(GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/subscribers", _settings.AllowUnmatchedRouteParameters, routeReplacements), false);
                }
                else
                {
                    ____queryBuilder4 = new GeneratedQueryStringBuilder(GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/lists/{listId}/subscribers", _settings.AllowUnmatchedRouteParameters, (21, 29), listId), false);
                }

                if (cursor != null)
                {
                    ____queryBuilder4.AddPreEscapedKey("cursor", __useDefaultFormatting ? cursor : GeneratedRequestRunner.FormatUrlParameter(_settings, cursor, ______cursorAttributeProvider2, typeof(string)), false);
                }

                if (__useDefaultFormatting)
                {
                    ____queryBuilder4.AddFormattedPreEscapedKey<int>("per_page", per_page, null, false);
                }
                else
                {
                    ____queryBuilder4.AddPreEscapedKey("per_page", GeneratedRequestRunner.FormatUrlParameter(_settings, per_page, ______per_pageAttributeProvider2, typeof(int)), false);
                }

                // Create the HttpRequestMessage for the exact request path and query string known at the call site.
                var __rm = default(System.Net.Http.HttpRequestMessage);

                // Build the relative URL with the primary formatting path and append the query string.
                __rm = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder4.Build(), _settings.UrlResolution));

                // Set any headers

                GeneratedRequestRunner.SetHeader(__rm, "Accept", "application/json", _settings.ValidateHeaders);

                // Record method-level options and captured arguments before sending.

                GeneratedRequestRunner.AddConfiguredRequestOptions(__rm, _settings, typeof(global::ZaltaNix.Contracts.Api.IZaltaNixApi));

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodName, "GetEmailListSubscribersPageAsync");

                GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/lists/{listId}/subscribers");

                if (_settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(__rm, HttpRequestMessageOptions.MethodArguments, new object[] { listId, cursor, per_page });
                }


                // Send the request and return the raw response task.
                return GeneratedRequestRunner.SendAsync<global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.MailcoachSubscriberResponse>, global::ZaltaNix.Models.Responses.LeadRetrievalCursorPage<global::ZaltaNix.Models.Responses.MailcoachSubscriberResponse>>(Client, __rm, _settings, false, true, false, default);
            }
        }
    }
}
