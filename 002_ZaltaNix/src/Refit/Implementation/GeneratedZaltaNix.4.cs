/*
 * Implements ZaltaNix.Contracts.Api.IZaltaNixApi so that each method turns its arguments into one
 * HttpRequestMessage and returns the task from GeneratedRequestRunner.SendAsync, which yields the
 * response read as the declared type. Each method reads the _settings field once and takes every
 * formatting, validation, buffering and capture choice from that one snapshot. Every method
 * follows the same order: build the path or query string, create the message, attach and pass on
 * body content where there is a request object, set Accept, apply configured options, then record
 * the method name, the path template and, if enabled, the arguments. Route values go through
 * BuildRequestPath, query values through GeneratedQueryStringBuilder and request objects through
 * CreateBodyContent, and results come back as models, lists or raw JsonElement values.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace Refit.Implementation {
    static partial class GeneratedZaltaNix
    {
        sealed partial class ZaltaNixContractsApiIZaltaNixApi : ZaltaNix.Contracts.Api.IZaltaNixApi
        {
            /// <summary>
            /// Serializes request into a POST body for the screenshot path and returns the parsed
            /// BuildAndSendCampaign-style typed response; the body is created inside the object
            /// initializer, so the message is never used without content, and the same
            /// settings.Buffered value that shapes the content is later handed to SendAsync.
            /// </summary>
            public Task<ZaltaNix.Models.Requests.BrowserlessScreenshotResponse> PostBrowserlessScreenshotAsync(ZaltaNix.Models.Requests.BrowserlessScreenshotRequest request)
            {
                // Copying _settings into a local means every later step of this call works from
                // one settings object, even if the field is reassigned while the request is being
                // built.
                var ______settings = _settings;
                // BuildRelativeUri resolves the fixed path against Client using
                // settings.UrlResolution; the body uses BodySerializationMethod.Default and
                // receives the negation of settings.Buffered, so Buffered set to true passes false
                // here.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/browserless/chrome/screenshot", ______settings.UrlResolution)) { Content = GeneratedRequestRunner.CreateBodyContent<ZaltaNix.Models.Requests.BrowserlessScreenshotRequest>(______settings, request, BodySerializationMethod.Default, !______settings.Buffered), };
                // The content is replaced by whatever CompressBodyContent returns for
                // RequestCompression.None and CompressionLevel.Optimal; this must follow the
                // initializer because it takes the content just created as input.
                ______requestMessage.Content = GeneratedRequestRunner.CompressBodyContent(______requestMessage.Content, ______settings, RequestCompression.None, CompressionLevel.Optimal);
                // Every method in this class sets Accept to application/json;
                // settings.ValidateHeaders is passed through to SetHeader along with the value.
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                // Options configured in settings are attached together with the contract's
                // interface type, and this runs before the per-call properties below are recorded.
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                // Storing the interface method name as a request property lets code that later
                // handles this HttpRequestMessage tell which API method built it.
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "PostBrowserlessScreenshotAsync");
                // The template is recorded verbatim; here it equals the actual path because this
                // route has no placeholders and no query values.
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/browserless/chrome/screenshot");
                // Capture runs only when enabled; the array lists arguments in declaration order,
                // here just request, the same object that was serialized into the body.
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{request});
                // The response type appears twice as type arguments; settings.Buffered fills the
                // position that the bodyless methods fill with false, and CancellationToken.None
                // is passed because the interface method takes no token, so a caller cannot cancel
                // through this method.
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Requests.BrowserlessScreenshotResponse, ZaltaNix.Models.Requests.BrowserlessScreenshotResponse>(Client, ______requestMessage, ______settings, false, true, ______settings.Buffered, CancellationToken.None);
            }
            /// <summary>
            /// Sends request as a POST body to the campaign build-and-send path and parses the
            /// reply into BuildAndSendCampaignResponse, following the same steps as the screenshot
            /// method.
            /// </summary>
            public Task<ZaltaNix.Models.Responses.BuildAndSendCampaignResponse> BuildAndSendCampaignAsync(ZaltaNix.Models.Requests.BuildAndSendCampaignRequest request)
            {
                var ______settings = _settings;
                // The path has no placeholders, so it goes straight to BuildRelativeUri without
                // the route or query builders the id-based and paged methods need.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/mailcoach/campaigns/build-and-send", ______settings.UrlResolution)) { Content = GeneratedRequestRunner.CreateBodyContent<ZaltaNix.Models.Requests.BuildAndSendCampaignRequest>(______settings, request, BodySerializationMethod.Default, !______settings.Buffered), };
                ______requestMessage.Content = GeneratedRequestRunner.CompressBodyContent(______requestMessage.Content, ______settings, RequestCompression.None, CompressionLevel.Optimal);
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "BuildAndSendCampaignAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/campaigns/build-and-send");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{request});
                // Only methods that carry a request body pass settings.Buffered in this position;
                // the GET methods and the bodyless POSTs pass false.
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Responses.BuildAndSendCampaignResponse, ZaltaNix.Models.Responses.BuildAndSendCampaignResponse>(Client, ______requestMessage, ______settings, false, true, ______settings.Buffered, CancellationToken.None);
            }
            /// <summary>
            /// Issues a GET with no parameters and no body and returns the reply read as a list of
            /// SpaceResponse.
            /// </summary>
            public Task<List<ZaltaNix.Models.Responses.SpaceResponse>> GetSpacesForUserAsync()
            {
                var ______settings = _settings;
                // No Content is assigned, so the message goes out without a body and there is no
                // compression step.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/spaces", ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetSpacesForUserAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/spaces");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, Array.Empty<object>());
                return GeneratedRequestRunner.SendAsync<List<ZaltaNix.Models.Responses.SpaceResponse>, List<ZaltaNix.Models.Responses.SpaceResponse>>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Fetches one cursor-paged listing: per_page is always sent and cursor only when it is
            /// not null, so per_page 20 with a null cursor builds
            /// /api/user/mailcoach/campaigns?per_page=20, and a non-null cursor appends a cursor
            /// key after it.
            /// </summary>
            public Task<ZaltaNix.Models.Campaigns.CampaignCursorPage> GetUserMailcoachCampaignsAsync(int per_page, string cursor)
            {
                var ______settings = _settings;
                // The formatting mode is read once and reused for every parameter, so all values
                // of one call take the same branch.
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______qsBuilder = new GeneratedQueryStringBuilder("/api/user/mailcoach/campaigns");
                // In the default branch the int goes in through the typed
                // AddFormattedPreEscapedKey<int>; otherwise FormatUrlParameter formats it with
                // settings and the ______per_pageAttributeProvider3 field, and the resulting
                // string is added. Being a non-nullable int, per_page is added on every call, 0
                // included.
                if (______useDefaultUrlFormatting)
                    ______qsBuilder.AddFormattedPreEscapedKey<int>("per_page", per_page);
                else
                    ______qsBuilder.AddPreEscapedKey("per_page", GeneratedRequestRunner.FormatUrlParameter(______settings, per_page, ______per_pageAttributeProvider3, typeof(int)));
                // The null check is the only guard, so a null cursor leaves the key out of the URL
                // entirely; in the default branch the string is handed over as is, otherwise it is
                // formatted with ______cursorAttributeProvider3 first.
                if (cursor != null)
                    ______qsBuilder.AddPreEscapedKey("cursor", ______useDefaultUrlFormatting ? cursor : GeneratedRequestRunner.FormatUrlParameter(______settings, cursor, ______cursorAttributeProvider3, typeof(string)));
                // Build() produces the path joined with its query string, and that combined string
                // is what BuildRelativeUri resolves against Client.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______qsBuilder.Build(), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetUserMailcoachCampaignsAsync");
                // The template is recorded without any query string, so calls with different
                // per_page or cursor values all record the same value.
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/user/mailcoach/campaigns");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{per_page, cursor});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Campaigns.CampaignCursorPage, ZaltaNix.Models.Campaigns.CampaignCursorPage>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Fetches one campaign by id and returns the reply body as an untyped JsonElement
            /// rather than a model.
            /// </summary>
            public Task<JsonElement> GetMailcoachCampaignAsync(int id)
            {
                var ______settings = _settings;
                // The formatting mode chooses between the two ways of filling the {id} slot below.
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // The pair (25, 29) marks where "{id}" sits in the template:
                // "/api/mailcoach/campaigns/" is 25 characters, so the opening brace is at index
                // 25 and the position just after the closing brace is 29. In default mode the int
                // is passed directly; otherwise it is first formatted to a string with
                // GeneratedParameterAttributeProvider.Empty. With id 42 the path becomes
                // /api/mailcoach/campaigns/42. These numbers must change if the text before the
                // placeholder changes.
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/campaigns/{id}", ______settings.AllowUnmatchedRouteParameters, (25, 29), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/campaigns/{id}", ______settings.AllowUnmatchedRouteParameters, [(((25, 29), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                // The filled path, not the template, becomes the request URI.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetMailcoachCampaignAsync");
                // The template is recorded with {id} unsubstituted, so every id records the same
                // template value.
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/campaigns/{id}");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                // Using JsonElement for both type arguments skips model mapping; the caller reads
                // the properties it needs from the element.
                return GeneratedRequestRunner.SendAsync<JsonElement, JsonElement>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Posts to the cancel sub-path of one campaign with no body; id is the only input and
            /// the reply is read as CampaignActionResult.
            /// </summary>
            public Task<ZaltaNix.Models.Campaigns.CampaignActionResult> CancelMailcoachCampaignAsync(int id)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // The span stays (25, 29) because "/cancel" follows the placeholder and leaves the
                // 25 characters before "{id}" unchanged.
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/campaigns/{id}/cancel", ______settings.AllowUnmatchedRouteParameters, (25, 29), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/campaigns/{id}/cancel", ______settings.AllowUnmatchedRouteParameters, [(((25, 29), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                // Although this is a POST, no Content is set, so there is no compression step and
                // SendAsync gets false where body-carrying methods pass settings.Buffered.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "CancelMailcoachCampaignAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/campaigns/{id}/cancel");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Campaigns.CampaignActionResult, ZaltaNix.Models.Campaigns.CampaignActionResult>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Posts with no body to the send-immediately sub-path of one campaign and returns the
            /// same CampaignActionResult type as cancel and delete.
            /// </summary>
            public Task<ZaltaNix.Models.Campaigns.CampaignActionResult> SendMailcoachCampaignImmediatelyAsync(int id)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // Again (25, 29): the suffix after the placeholder does not shift the index of
                // "{id}" within the template.
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/campaigns/{id}/send-immediately", ______settings.AllowUnmatchedRouteParameters, (25, 29), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/campaigns/{id}/send-immediately", ______settings.AllowUnmatchedRouteParameters, [(((25, 29), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "SendMailcoachCampaignImmediatelyAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/campaigns/{id}/send-immediately");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Campaigns.CampaignActionResult, ZaltaNix.Models.Campaigns.CampaignActionResult>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Uses the exact template of the single-campaign GET with the DELETE verb, so only the
            /// verb and the recorded method name tell the two requests apart.
            /// </summary>
            public Task<ZaltaNix.Models.Campaigns.CampaignActionResult> DeleteMailcoachCampaignAsync(int id)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailcoach/campaigns/{id}", ______settings.AllowUnmatchedRouteParameters, (25, 29), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailcoach/campaigns/{id}", ______settings.AllowUnmatchedRouteParameters, [(((25, 29), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                // HttpMethod.Delete with no Content; the id in the path is the only thing
                // identifying what is removed.
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Delete, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "DeleteMailcoachCampaignAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailcoach/campaigns/{id}");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.Campaigns.CampaignActionResult, ZaltaNix.Models.Campaigns.CampaignActionResult>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Sends the search criteria as a POST body rather than as query values and reads the
            /// reply as SentEmailCursorPage.
            /// </summary>
            public Task<ZaltaNix.Models.SentEmails.SentEmailCursorPage> SearchMailgunMessagesAsync(ZaltaNix.Models.SentEmails.SentEmailSearchRequest request)
            {
                var ______settings = _settings;
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Post, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/mailgun/messages/search", ______settings.UrlResolution)) { Content = GeneratedRequestRunner.CreateBodyContent<ZaltaNix.Models.SentEmails.SentEmailSearchRequest>(______settings, request, BodySerializationMethod.Default, !______settings.Buffered), };
                ______requestMessage.Content = GeneratedRequestRunner.CompressBodyContent(______requestMessage.Content, ______settings, RequestCompression.None, CompressionLevel.Optimal);
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "SearchMailgunMessagesAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailgun/messages/search");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{request});
                // Like the other body-carrying POSTs, this passes settings.Buffered to SendAsync,
                // matching the negated flag given to CreateBodyContent.
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.SentEmails.SentEmailCursorPage, ZaltaNix.Models.SentEmails.SentEmailCursorPage>(Client, ______requestMessage, ______settings, false, true, ______settings.Buffered, CancellationToken.None);
            }
            /// <summary>
            /// Fetches one sent message by id and returns the reply as an untyped JsonElement.
            /// </summary>
            public Task<JsonElement> GetMailgunMessageAsync(int id)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // Here the span is (22, 26): "/api/mailgun/messages/" is 22 characters, so the
                // opening brace is at index 22 and the position after the closing brace is 26; id
                // 7 yields /api/mailgun/messages/7.
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailgun/messages/{id}", ______settings.AllowUnmatchedRouteParameters, (22, 26), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailgun/messages/{id}", ______settings.AllowUnmatchedRouteParameters, [(((22, 26), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetMailgunMessageAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailgun/messages/{id}");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                return GeneratedRequestRunner.SendAsync<JsonElement, JsonElement>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Fetches the raw form of one sent message and reads it into SentEmailRawResponse;
            /// only the path suffix and the result type differ from the JsonElement fetch.
            /// </summary>
            public Task<ZaltaNix.Models.SentEmails.SentEmailRawResponse> GetMailgunMessageRawAsync(int id)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // The span matches the plain message path, (22, 26), since "/raw" comes after the
                // placeholder.
                var ______basePath = ______useDefaultUrlFormatting
                    ? GeneratedRequestRunner.BuildRequestPath<int>("/api/mailgun/messages/{id}/raw", ______settings.AllowUnmatchedRouteParameters, (22, 26), id)
                    : GeneratedRequestRunner.BuildRequestPath("/api/mailgun/messages/{id}/raw", ______settings.AllowUnmatchedRouteParameters, [(((22, 26), GeneratedRequestRunner.FormatUrlParameter(______settings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))))]);
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______basePath, ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetMailgunMessageRawAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailgun/messages/{id}/raw");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{id});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.SentEmails.SentEmailRawResponse, ZaltaNix.Models.SentEmails.SentEmailRawResponse>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Builds a listing query from five values: the four ints are always added and cursor
            /// only when not null. Keys are appended in the order of the statements, so ids 7, 25,
            /// 1 and 0 with a null cursor give the keys mailgun_message_id, per_page, page and
            /// include_shared_link in that order with no cursor key.
            /// </summary>
            public Task<ZaltaNix.Models.SentEmails.SentEmailWebhookPage> GetMailgunWebhooksAsync(int mailgun_message_id, int per_page, int page, int include_shared_link, string cursor)
            {
                var ______settings = _settings;
                var ______useDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______qsBuilder = new GeneratedQueryStringBuilder("/api/mailgun/webhooks");
                // Each int parameter repeats the same choice: the typed add in default mode, or
                // FormatUrlParameter with its own attribute provider field, here
                // ______mailgun_message_idAttributeProvider.
                if (______useDefaultUrlFormatting)
                    ______qsBuilder.AddFormattedPreEscapedKey<int>("mailgun_message_id", mailgun_message_id);
                else
                    ______qsBuilder.AddPreEscapedKey("mailgun_message_id", GeneratedRequestRunner.FormatUrlParameter(______settings, mailgun_message_id, ______mailgun_message_idAttributeProvider, typeof(int)));
                // per_page here uses the ______per_pageAttributeProvider4 field, separate from the
                // one the campaign listing uses.
                if (______useDefaultUrlFormatting)
                    ______qsBuilder.AddFormattedPreEscapedKey<int>("per_page", per_page);
                else
                    ______qsBuilder.AddPreEscapedKey("per_page", GeneratedRequestRunner.FormatUrlParameter(______settings, per_page, ______per_pageAttributeProvider4, typeof(int)));
                if (______useDefaultUrlFormatting)
                    ______qsBuilder.AddFormattedPreEscapedKey<int>("page", page);
                else
                    ______qsBuilder.AddPreEscapedKey("page", GeneratedRequestRunner.FormatUrlParameter(______settings, page, ______pageAttributeProvider, typeof(int)));
                // include_shared_link is an int, so it is always sent as a number, 0 included, and
                // never left out the way a null cursor is.
                if (______useDefaultUrlFormatting)
                    ______qsBuilder.AddFormattedPreEscapedKey<int>("include_shared_link", include_shared_link);
                else
                    ______qsBuilder.AddPreEscapedKey("include_shared_link", GeneratedRequestRunner.FormatUrlParameter(______settings, include_shared_link, ______include_shared_linkAttributeProvider, typeof(int)));
                // A null cursor leaves the key out; otherwise it is passed as is in default mode
                // or formatted with ______cursorAttributeProvider4.
                if (cursor != null)
                    ______qsBuilder.AddPreEscapedKey("cursor", ______useDefaultUrlFormatting ? cursor : GeneratedRequestRunner.FormatUrlParameter(______settings, cursor, ______cursorAttributeProvider4, typeof(string)));
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______qsBuilder.Build(), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetMailgunWebhooksAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/mailgun/webhooks");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, new object[]{mailgun_message_id, per_page, page, include_shared_link, cursor});
                return GeneratedRequestRunner.SendAsync<ZaltaNix.Models.SentEmails.SentEmailWebhookPage, ZaltaNix.Models.SentEmails.SentEmailWebhookPage>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
            /// <summary>
            /// Issues a GET to the user conversations path with no parameters or body and reads the
            /// reply as a list of SinchConversationResponse.
            /// </summary>
            public Task<List<ZaltaNix.Models.Responses.SinchConversationResponse>> GetConversationsAsync()
            {
                var ______settings = _settings;
                var ______requestMessage = new HttpRequestMessage(HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/user/sinch/conversations", ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______requestMessage, "Accept", "application/json", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, ______settings, typeof(ZaltaNix.Contracts.Api.IZaltaNixApi));
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.MethodName, "GetConversationsAsync");
                GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, HttpRequestMessageOptions.RelativePathTemplate, "/api/user/sinch/conversations");
                if (______settings.CaptureMethodArguments)
                    GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, HttpRequestMessageOptions.MethodArguments, Array.Empty<object>());
                // As with the other parameterless GET, the fixed arguments are false, true, false
                // and CancellationToken.None, with no buffering value taken from settings.
                return GeneratedRequestRunner.SendAsync<List<ZaltaNix.Models.Responses.SinchConversationResponse>, List<ZaltaNix.Models.Responses.SinchConversationResponse>>(Client, ______requestMessage, ______settings, false, true, false, CancellationToken.None);
            }
        }
    }
}
