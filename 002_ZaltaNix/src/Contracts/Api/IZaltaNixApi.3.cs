/*
 * Declares the backend's HTTP API as a Refit interface, and Refit builds the implementation at
 * runtime. Each method maps to one HTTP verb and route. Refit fills each {placeholder} from the
 * parameter with the same name, sends [Query] arguments in the query string and serializes [Body]
 * arguments as JSON. The interface-level Accept header applies to every call, and method-level
 * [Headers] add to it. The methods keep no shared state beyond the HttpClient the generated client
 * is bound to, so the base address and any authentication come from that client. Several list
 * endpoints page by cursor: the caller passes a cursor string back as a query parameter to get the
 * next page.
 */
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using ZaltaNix.Models.SentEmails;
using Refit;
using System.Net.Http;
using System.Text.Json;

namespace ZaltaNix.Contracts.Api;

/// <summary>
/// Refit interface defining all ML API endpoints.
/// Implemented at runtime by Refit's generated source.
/// </summary>
[Headers("Accept: application/json")]
public interface IZaltaNixApi
{
    // ── Authentication ───────────────────────────────────

    [Headers("Content-Type: application/json", "Accept: application/json")]
    [Post("/api/app/login")]
    Task<LoginResponse> LoginAsync([Body(BodySerializationMethod.Serialized)] LoginRequest request);

    /// <summary>
    /// {provider} is filled from the provider argument and the request is serialized as the JSON
    /// body. Unlike LoginAsync, there are no method-level headers, so the content type comes from
    /// the serializer.
    /// </summary>
    [Post("/api/app/login/{provider}/token")]
    Task<LoginResponse> LoginWithOAuthAsync(string provider, [Body] OAuthLoginRequest request);

    /// <summary>
    /// The token goes into the path rather than a body, so this POST sends no content.
    /// </summary>
    [Post("/api/login/onetime/{token}")]
    Task<LoginResponse> LoginWithSsoTokenAsync(string token);

    /// <summary>
    /// A bare Task reads no response body. When awaited, Refit raises a non-success status as an
    /// exception.
    /// </summary>
    [Post("/api/app/logout")]
    Task LogoutAsync();

    // ── Status / User ────────────────────────────────────

    [Get("/api/app/status")]
    Task<StatusResponse> GetStatusAsync();

    /// <summary>
    /// Query parameter names are the C# parameter names as written, so renaming include_teams
    /// changes the request. It defaults to true, so it is sent unless false is passed.
    /// </summary>
    [Get("/api/app/user")]
    Task<UserResponse> GetUserAsync([Query] bool include_teams = true);

    /// <summary>
    /// Uses the same route as GetUserAsync with PUT. The update request is the JSON body, and the
    /// updated user is deserialized from the reply.
    /// </summary>
    [Put("/api/app/user")]
    Task<UserResponse> UpdateUserAsync([Body] UserUpdateRequest request);

    /// <summary>
    /// Sent as multipart/form-data. AliasAs names the form part "photo", and the StreamPart carries
    /// the stream, file name and content type. The cancellation token cancels the HTTP call and is
    /// not sent.
    /// </summary>
    [Multipart]
    [Post("/api/users/{userId}/photo")]
    Task<UserPhotoUploadResponse> UploadUserPhotoAsync(int userId, [AliasAs("photo")] StreamPart photo, CancellationToken cancellationToken = default);

    /// <summary>
    /// Uses the same {userId} route as the upload above, with no body.
    /// </summary>
    [Delete("/api/users/{userId}/photo")]
    Task DeleteUserPhotoAsync(int userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both arguments go to the query string. Left at its default, source is sent as
    /// source=windows-app next to the email.
    /// </summary>
    [Get("/api/team-domains/check")]
    Task<TeamDomainCheckResponse> CheckTeamDomainAsync([Query] string email, [Query] string source = "windows-app");

    /// <summary>
    /// The team id fills the path, and the POST carries no body.
    /// </summary>
    [Post("/api/app/teams/{teamId}/switch")]
    Task<TeamSwitchResponse> SwitchTeamAsync(int teamId);

    // ── Presentations ────────────────────────────────────

    [Get("/api/app/presentations")]
    Task<List<PresentationResponse>> GetPresentationsAsync([Query] int include_files = 0);

    /// <summary>
    /// The single-item route has no /app segment, unlike the list call above, so the two routes
    /// must be changed separately.
    /// </summary>
    [Get("/api/presentations/{id}")]
    Task<PresentationResponse> GetPresentationAsync(int id);

    /// <summary>
    /// Returns only the files of one presentation, read by id.
    /// </summary>
    [Get("/api/presentations/{id}/files")]
    Task<List<PresentationFileResponse>> GetPresentationFilesAsync(int id);

    /// <summary>
    /// The sync request goes as a JSON body, and the reply is the resulting file list.
    /// </summary>
    [Post("/api/presentation-files")]
    Task<List<PresentationFileResponse>> SyncPresentationFilesAsync([Body] SyncFilesRequest request);

    /// <summary>
    /// Folders are listed under /api/app, while create, update and delete below use /api/folders.
    /// </summary>
    [Get("/api/app/folders")]
    Task<List<FolderResponse>> GetFoldersAsync();

    /// <summary>
    /// Create and update share FolderRequest. Update differs only by adding {id} to the path.
    /// </summary>
    [Post("/api/folders")]
    Task<FolderResponse> CreateFolderAsync([Body] FolderRequest request);

    /// <summary>
    /// {id} selects the folder to replace with the request body.
    /// </summary>
    [Put("/api/folders/{id}")]
    Task<FolderResponse> UpdateFolderAsync(int id, [Body] FolderRequest request);

    /// <summary>
    /// Returns no body, so success means only that no exception was raised.
    /// </summary>
    [Delete("/api/folders/{id}")]
    Task DeleteFolderAsync(int id);

    /// <summary>
    /// Lists labels. The single-label call below returns a wrapper type instead of a bare
    /// LabelResponse.
    /// </summary>
    [Get("/api/app/labels")]
    Task<List<LabelResponse>> GetLabelsAsync();

    /// <summary>
    /// The reply is deserialized into LabelShowEnvelope, so callers unwrap the label from it.
    /// </summary>
    [Get("/api/app/labels/{id}")]
    Task<LabelShowEnvelope> GetLabelAsync(int id);

    /// <summary>
    /// Bookmarks for the current user, with no paging parameters.
    /// </summary>
    [Get("/api/bookmarks")]
    Task<List<PresentationBookmarkResponse>> GetBookmarksAsync();

    /// <summary>
    /// A POST with no body. The server flips the bookmark state and returns the resulting bookmark.
    /// </summary>
    [Post("/api/bookmarks/presentations/{presentationId}/toggle")]
    Task<PresentationBookmarkResponse> ToggleBookmarkAsync(int presentationId);

    /// <summary>
    /// This header is added to the interface-level Accept header, so only search requests carry the
    /// source marker.
    /// </summary>
    [Headers("X-ML-Search-Source: windows")]
    [Post("/api/presentations/search")]
    Task<PresentationSearchPage> SearchPresentationsAsync([Body] SearchRequest request);

    /// <summary>
    /// One request carries a batch of search events. The reply type is shared with the opens batch
    /// below.
    /// </summary>
    [Post("/api/presentations/search/events/batch")]
    Task<PresentationSearchBatchResponse> PostPresentationSearchEventsBatchAsync([Body] PresentationSearchEventsBatchRequest request);

    /// <summary>
    /// Same pattern as the events batch, for open records.
    /// </summary>
    [Post("/api/presentations/search/opens/batch")]
    Task<PresentationSearchBatchResponse> PostPresentationSearchOpensBatchAsync([Body] PresentationSearchOpensBatchRequest request);

    // ── User Contacts ────────────────────────────────────

    /// <summary>Primary contact sync: cursor-paged chunks after <paramref name="min"/>.</summary>
    [Get("/api/user-contacts")]
    Task<UserContactsCursorResponse> GetUserContactsAsync(
        [Query] int min = 0,
        [Query] double start_at = 0,
        [Query] int chunk = 1000,
        [Query] int use_cursor = 1);

    /// <summary>
    /// start_at is nullable, and Refit leaves a null value out of the query string. chunk_size is
    /// always sent and defaults to 1000.
    /// </summary>
    [Get("/api/user-contacts/batch-cursors")]
    Task<UserContactsBatchCursorsResponse> GetUserContactsBatchCursorsAsync(
        [Query] int chunk_size = 1000,
        [Query] double? start_at = null);

    /// <summary>
    /// Search criteria go in a POST body rather than the query string.
    /// </summary>
    [Post("/api/user-contacts/search")]
    Task<List<UserContactResponse>> SearchUserContactsAsync([Body] UserContactSearchRequest request);

    /// <summary>
    /// Returns one contact, whether found or created by the server.
    /// </summary>
    [Post("/api/user-contacts/get-or-create")]
    Task<UserContactResponse> GetOrCreateUserContactAsync([Body] UserContactGetOrCreateRequest request);

    /// <summary>
    /// Creation posts to /api/user-contacts, while read, update and delete use
    /// /api/user/user-contacts/{id}.
    /// </summary>
    [Post("/api/user-contacts")]
    Task<UserContactResponse> CreateUserContactAsync([Body] UserContactRequest request);

    /// <summary>
    /// Reads one contact by id on the /api/user prefix.
    /// </summary>
    [Get("/api/user/user-contacts/{id}")]
    Task<UserContactResponse> GetUserContactAsync(int id);

    /// <summary>
    /// Same request type as creation, sent as a PUT to the contact's id.
    /// </summary>
    [Put("/api/user/user-contacts/{id}")]
    Task<UserContactResponse> UpdateUserContactAsync(int id, [Body] UserContactRequest request);

    /// <summary>
    /// No body in either direction.
    /// </summary>
    [Delete("/api/user/user-contacts/{id}")]
    Task DeleteUserContactAsync(int id);

    /// <summary>
    /// Returns the raw HttpResponseMessage, so reading and parsing the content and disposing the
    /// response are left to the caller.
    /// </summary>
    [Get("/api/contact-salutations")]
    Task<HttpResponseMessage> GetContactSalutationsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists saved search filters. Writes below go to /api/user-contact-search-filters without the
    /// /user prefix.
    /// </summary>
    [Get("/api/user/user-contact-search-filters")]
    Task<List<UserContactSearchFilterResponse>> GetUserContactSearchFiltersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Create and update share the write request type. The token only cancels the call.
    /// </summary>
    [Post("/api/user-contact-search-filters")]
    Task<UserContactSearchFilterResponse> CreateUserContactSearchFilterAsync(
        [Body] UserContactSearchFilterWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// {id} chooses the filter to overwrite.
    /// </summary>
    [Put("/api/user-contact-search-filters/{id}")]
    Task<UserContactSearchFilterResponse> UpdateUserContactSearchFilterAsync(
        int id,
        [Body] UserContactSearchFilterWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a filter by id, with no body.
    /// </summary>
    [Delete("/api/user-contact-search-filters/{id}")]
    Task DeleteUserContactSearchFilterAsync(int id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Shares its route with the status call below. POST starts a CRM sync for {userId}, and GET
    /// reads its status.
    /// </summary>
    [Post("/api/users/{userId}/contacts/sync-from-crm")]
    Task<UserContactCrmSyncStartResponse> StartUserContactCrmSyncAsync(
        int userId,
        [Body] UserContactCrmSyncStartRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the status of a CRM sync on the same route the start call posts to.
    /// </summary>
    [Get("/api/users/{userId}/contacts/sync-from-crm")]
    Task<UserContactCrmSyncStatusResponse> GetUserContactCrmSyncStatusAsync(
        int userId,
        CancellationToken cancellationToken = default);

    // ── Lead Retrieval ───────────────────────────────────

    [Get("/api/app/leadretrieval/events")]
    Task<LeadRetrievalCursorPage<EventResponse>> GetEventsPageAsync([Query] int? per_page = null, [Query] string? cursor = null);

    /// <summary>
    /// Fetches one event by id.
    /// </summary>
    [Get("/api/leadretrieval/events/{eventId}")]
    Task<EventResponse> GetEventAsync(int eventId);

    /// <summary>
    /// per_page and cursor are nullable and omitted when null. A first-page call passes neither,
    /// and later calls pass the cursor from the previous page.
    /// </summary>
    [Get("/api/leadretrieval/events/{eventId}/attendees")]
    Task<LeadRetrievalCursorPage<AttendeeResponse>> GetAttendeesPageAsync(int eventId, [Query] int? per_page = null, [Query] string? cursor = null);

    /// <summary>
    /// Adds an attendee to {eventId} from the JSON body.
    /// </summary>
    [Post("/api/leadretrieval/events/{eventId}/attendees")]
    Task<AttendeeResponse> CreateAttendeeAsync(int eventId, [Body] AttendeeRequest request);

    /// <summary>
    /// Posts scanned badge data to the event and returns the resulting attendee.
    /// </summary>
    [Post("/api/leadretrieval/events/{eventId}/scan")]
    Task<AttendeeResponse> ScanBadgeAsync(int eventId, [Body] BadgeScanRequest request);

    /// <summary>
    /// Attendee ids are strings here, unlike the int event ids, so they are substituted into the
    /// path as text.
    /// </summary>
    [Put("/api/leadretrieval/attendees/{attendeeId}")]
    Task<AttendeeResponse> UpdateAttendeeAsync(string attendeeId, [Body] AttendeeRequest request);

    /// <summary>
    /// Uses the same string attendee id as the update, and returns no body.
    /// </summary>
    [Delete("/api/leadretrieval/attendees/{attendeeId}")]
    Task DeleteAttendeeAsync(string attendeeId);

    // ── Shared Links ─────────────────────────────────────

    [Post("/api/shared-links")]
    Task<SharedLinkResponse> CreateSharedLinkAsync([Body] SharedLinkRequest request);

    // ── Quick Share ─────────────────────────────────────

    /// <summary>
    /// Simple share endpoint for immediate sharing.
    /// </summary>
    [Post("/api/presentations/quick-share")]
    Task QuickShareAsync([Body] QuickShareRequest request);

    // ── Device events ───────────────────────────────────

    [Post("/api/app/events")]
    Task PostDeviceEventAsync([Body] DeviceEventRequest request);

    // ── Haystack ─────────────────────────────────────────

    [Post("/api/haystack/ask")]
    Task<HaystackResponse> HaystackAskAsync([Body] HaystackAskRequest request);

    /// <summary>
    /// With the defaults, the query is include=mine&amp;order_dir=desc&amp;max=50.
    /// </summary>
    [Get("/api/haystack/requests")]
    Task<List<HaystackResponse>> GetHaystackHistoryAsync([Query] string include = "mine", [Query] string order_dir = "desc", [Query] int max = 50);

    /// <summary>
    /// Fetches one request by id.
    /// </summary>
    [Get("/api/haystack/requests/{requestId}")]
    Task<HaystackResponse> GetHaystackRequestAsync(int requestId);

    /// <summary>
    /// The rating goes in the body, and the updated response comes back.
    /// </summary>
    [Post("/api/haystack/requests/{requestId}/rate")]
    Task<HaystackResponse> RateHaystackResponseAsync(int requestId, [Body] HaystackRatingRequest request);

    // ── CRM ──────────────────────────────────────────────

    [Get("/api/{crmProvider}/contacts")]
    Task<List<CrmContactResponse>> GetCrmContactsAsync(string crmProvider, [Query] string? min = null, [Query] long start_at = 0);

    /// <summary>
    /// {crmProvider} fills the first path segment, so one method serves any provider. min is
    /// omitted when null. start_at is a long and is always sent, as 0 by default.
    /// </summary>
    [Get("/api/{crmProvider}/accounts")]
    Task<List<CrmAccountResponse>> GetCrmAccountsAsync(string crmProvider, [Query] string? min = null, [Query] long start_at = 0);

    /// <summary>
    /// Same paging parameters as accounts, on the person-accounts route.
    /// </summary>
    [Get("/api/{crmProvider}/person-accounts")]
    Task<List<CrmAccountResponse>> GetCrmPersonAccountsAsync(string crmProvider, [Query] string? min = null, [Query] long start_at = 0);

    /// <summary>
    /// Same provider and paging pattern as the other CRM lists.
    /// </summary>
    [Get("/api/{crmProvider}/addresses")]
    Task<List<CrmAddressResponse>> GetCrmAddressesAsync(string crmProvider, [Query] string? min = null, [Query] long start_at = 0);

    /// <summary>
    /// Same provider and paging pattern, returning CRM users.
    /// </summary>
    [Get("/api/{crmProvider}/users")]
    Task<List<CrmUserResponse>> GetCrmUsersAsync(string crmProvider, [Query] string? min = null, [Query] long start_at = 0);

    /// <summary>
    /// The query goes in the body to the provider's query route.
    /// </summary>
    [Post("/api/{crmProvider}/query")]
    Task<CrmQueryResult> ExecuteCrmQueryAsync(string crmProvider, [Body] CrmQueryRequest request);

    [Get("/api/{crmProvider}/objects/{object}/{objectId}")]
    Task<CrmObjectResponse> GetCrmObjectAsync(string crmProvider, string @object, string objectId);

    // ── OAuth Tokens ─────────────────────────────────────

    [Get("/api/user/oauth-tokens")]
    Task<List<OAuthTokenResponse>> GetOAuthTokensAsync(CancellationToken cancellationToken = default);

    // ── Products (for purchase drawer) ───────────────────

    [Get("/api/products")]
    Task<List<ProductResponse>> GetProductsAsync([Query] string include = "presentation_ids");

    // ── Email lists / Mailcoach ──────────────────────────

    [Get("/api/user/mailcoach/email-lists")]
    Task<LeadRetrievalCursorPage<EmailListResponse>> GetEmailListsPageAsync(
        [Query] string? cursor = null,
        [Query] int per_page = 500);

    /// <summary>
    /// Creation shares EmailListWriteRequest with the update below.
    /// </summary>
    [Post("/api/mailcoach/lists")]
    Task<EmailListResponse> CreateEmailListAsync([Body] EmailListWriteRequest request);

    /// <summary>
    /// CollectionFormat.Multi repeats the key for each item. For listIds [3, 7] the query reads
    /// list_ids[]=3&amp;list_ids[]=7 in decoded form.
    /// </summary>
    [Get("/api/mailcoach/lists/merge-preview")]
    Task<EmailListMergePreviewResponse> GetEmailListsMergePreviewAsync([Query(CollectionFormat.Multi)] [AliasAs("list_ids[]")] IEnumerable<int> listIds);

    /// <summary>
    /// Fetches one list by id.
    /// </summary>
    [Get("/api/mailcoach/lists/{listId}")]
    Task<EmailListResponse> GetEmailListAsync(int listId);

    /// <summary>
    /// {listId} selects the list replaced by the body.
    /// </summary>
    [Put("/api/mailcoach/lists/{listId}")]
    Task<EmailListResponse> UpdateEmailListAsync(int listId, [Body] EmailListWriteRequest request);

    /// <summary>
    /// Deletes a list and returns no body.
    /// </summary>
    [Delete("/api/mailcoach/lists/{listId}")]
    Task DeleteEmailListAsync(int listId);

    /// <summary>
    /// The copy request body describes the new list, and the created copy is returned.
    /// </summary>
    [Post("/api/mailcoach/lists/{listId}/copy")]
    Task<EmailListResponse> CopyEmailListAsync(int listId, [Body] EmailListCopyRequest request);

    /// <summary>
    /// Cursor paging: cursor is omitted when null, and per_page is always sent, as 500 by default.
    /// </summary>
    [Get("/api/mailcoach/lists/{listId}/subscribers")]
    Task<LeadRetrievalCursorPage<MailcoachSubscriberResponse>> GetEmailListSubscribersPageAsync(
        int listId,
        [Query] string? cursor = null,
        [Query] int per_page = 500);

    /// <summary>
    /// Contacts to add go in the body, and the result type reports the outcome.
    /// </summary>
    [Post("/api/mailcoach/lists/{listId}/contacts")]
    Task<AddContactsToListResult> AddContactsToEmailListAsync(int listId, [Body] AddContactsToListRequest request);

    /// <summary>
    /// A DELETE that still carries a JSON body naming the subscribers to remove.
    /// </summary>
    [Delete("/api/mailcoach/lists/{listId}/subscribers")]
    Task DeleteEmailListSubscribersAsync(int listId, [Body] DeleteSubscribersRequest request);

    /// <summary>
    /// Reached through the contact's route under /api/user/user-contacts, not through a list route.
    /// </summary>
    [Get("/api/user/user-contacts/{userContactId}/email-lists")]
    Task<ContactEmailListsPage> GetContactEmailListsAsync(int userContactId);

    // ── Email marketing / Mailcoach (custom tags + render) ──

    [Get("/api/share-templates/user")]
    Task<List<ShareTemplateResponse>> GetShareTemplatesForUserAsync([Query] int is_app = 1);

    /// <summary>
    /// Recent templates for the user, with no query parameters.
    /// </summary>
    [Get("/api/share-templates/user/recent")]
    Task<List<ShareTemplateResponse>> GetRecentShareTemplatesForUserAsync();

    /// <summary>
    /// Fetches one template by id.
    /// </summary>
    [Get("/api/share-templates/{templateId}")]
    Task<ShareTemplateResponse> GetShareTemplateAsync(int templateId);

    /// <summary>
    /// The address to verify goes in a POST body.
    /// </summary>
    [Post("/api/email-verification/verify")]
    Task<EmailVerificationVerifyResponse> VerifyEmailAsync([Body] EmailVerificationVerifyRequest request);

    /// <summary>
    /// The email is passed in the query string, not the path.
    /// </summary>
    [Get("/api/email-verification/did-last-message-bounce")]
    Task<EmailVerificationBounceResponse> DidLastMessageBounceAsync([Query] string email);

    /// <summary>
    /// Render input goes in the body, and the rendered output comes back.
    /// </summary>
    [Post("/api/share-templates/{templateId}/render")]
    Task<ShareTemplateRenderResponse> RenderShareTemplateAsync(
        int templateId,
        [Body] ShareTemplateRenderRequest request);

    /// <summary>
    /// Subject lines belong to the template in the path.
    /// </summary>
    [Get("/api/share-templates/{templateId}/subject-lines")]
    Task<List<ShareTemplateSubjectLineResponse>> GetShareTemplateSubjectLinesAsync(int templateId);

    /// <summary>
    /// template_id has no default, so every call must supply it.
    /// </summary>
    [Get("/api/share-template-custom-tags")]
    Task<List<ShareTemplateCustomTagResponse>> GetShareTemplateCustomTagsAsync([Query] int template_id);

    /// <summary>
    /// status is always sent, as "Active" unless overridden.
    /// </summary>
    [Get("/api/email-fragments")]
    Task<List<EmailFragmentResponse>> GetEmailFragmentsAsync([Query] string status = "Active");

    /// <summary>
    /// Fragments scoped to one template, unlike the global list above.
    /// </summary>
    [Get("/api/share-templates/{templateId}/email-fragments")]
    Task<List<EmailFragmentResponse>> GetShareTemplateEmailFragmentsAsync(int templateId);

    // ── Browserless desktop preview rasterize ──

    [Post("/api/browserless/chrome/screenshot")]
    Task<BrowserlessScreenshotResponse> PostBrowserlessScreenshotAsync(
        [Body] BrowserlessScreenshotRequest request);

    // ── Build & send campaign ──

    [Post("/api/mailcoach/campaigns/build-and-send")]
    Task<BuildAndSendCampaignResponse> BuildAndSendCampaignAsync(
        [Body] BuildAndSendCampaignRequest request);

    /// <summary>
    /// Lists spaces for the current user, with no parameters.
    /// </summary>
    [Get("/api/spaces")]
    Task<List<SpaceResponse>> GetSpacesForUserAsync();

    // ── Campaigns & sent emails ──

    [Get("/api/user/mailcoach/campaigns")]
    Task<CampaignCursorPage> GetUserMailcoachCampaignsAsync(
        [Query] int per_page = 50,
        [Query] string? cursor = null);

    /// <summary>
    /// Returns an untyped JsonElement, so callers read fields themselves.
    /// </summary>
    [Get("/api/mailcoach/campaigns/{id}")]
    Task<JsonElement> GetMailcoachCampaignAsync(int id);

    /// <summary>
    /// Cancel, send-immediately and delete all return CampaignActionResult.
    /// </summary>
    [Post("/api/mailcoach/campaigns/{id}/cancel")]
    Task<CampaignActionResult> CancelMailcoachCampaignAsync(int id);

    /// <summary>
    /// A POST with no body, keyed only by the campaign id.
    /// </summary>
    [Post("/api/mailcoach/campaigns/{id}/send-immediately")]
    Task<CampaignActionResult> SendMailcoachCampaignImmediatelyAsync(int id);

    /// <summary>
    /// Unlike most deletes here, this one reads a result body.
    /// </summary>
    [Delete("/api/mailcoach/campaigns/{id}")]
    Task<CampaignActionResult> DeleteMailcoachCampaignAsync(int id);

    /// <summary>
    /// Search criteria go in a POST body, and the result is a cursor page.
    /// </summary>
    [Post("/api/mailgun/messages/search")]
    Task<SentEmailCursorPage> SearchMailgunMessagesAsync(
        [Body] SentEmailSearchRequest request);

    /// <summary>
    /// An untyped JsonElement, like the campaign detail call.
    /// </summary>
    [Get("/api/mailgun/messages/{id}")]
    Task<JsonElement> GetMailgunMessageAsync(int id);

    /// <summary>
    /// The raw message form, deserialized into SentEmailRawResponse.
    /// </summary>
    [Get("/api/mailgun/messages/{id}/raw")]
    Task<SentEmailRawResponse> GetMailgunMessageRawAsync(int id);

    /// <summary>
    /// mailgun_message_id is required. Both page and cursor exist: page defaults to 1, and cursor
    /// is omitted when null.
    /// </summary>
    [Get("/api/mailgun/webhooks")]
    Task<SentEmailWebhookPage> GetMailgunWebhooksAsync(
        [Query] int mailgun_message_id,
        [Query] int per_page = 100,
        [Query] int page = 1,
        [Query] int include_shared_link = 1,
        [Query] string? cursor = null);

    // ── Sinch Conversations ────────────────────────────

    [Get("/api/user/sinch/conversations")]
    Task<List<SinchConversationResponse>> GetConversationsAsync();

    /// <summary>
    /// Creates a conversation from the JSON body.
    /// </summary>
    [Post("/api/sinch/conversations")]
    Task<SinchConversationResponse> CreateConversationAsync([Body] SinchCreateConversationRequest request);

    /// <summary>
    /// Fetches one conversation by id.
    /// </summary>
    [Get("/api/sinch/conversations/{conversationId}")]
    Task<SinchConversationResponse> GetConversationAsync(int conversationId);

    /// <summary>
    /// Returns all messages of the conversation in one list, with no paging parameters.
    /// </summary>
    [Get("/api/sinch/conversations/{conversationId}/messages")]
    Task<List<SinchMessageResponse>> GetMessagesAsync(int conversationId);

    /// <summary>
    /// The message goes in the body, and the stored message is returned.
    /// </summary>
    [Post("/api/sinch/conversations/{conversationId}/messages")]
    Task<SinchMessageResponse> SendMessageAsync(int conversationId, [Body] SinchSendMessageRequest request);

    /// <summary>
    /// A PATCH with no body that returns the updated conversation.
    /// </summary>
    [Patch("/api/sinch/conversations/{conversationId}/mark-as-read")]
    Task<SinchConversationResponse> MarkAsReadAsync(int conversationId);

    /// <summary>
    /// Lists the user's message templates.
    /// </summary>
    [Get("/api/user/sinch/templates")]
    Task<List<SinchTemplateResponse>> GetTemplatesAsync();

    /// <summary>
    /// Render input goes in the body for {templateId}.
    /// </summary>
    [Post("/api/sinch/templates/{templateId}/render")]
    Task<SinchRenderTemplateResponse> RenderTemplateAsync(int templateId, [Body] SinchRenderTemplateRequest request);

    /// <summary>
    /// Lists contacts, with no parameters.
    /// </summary>
    [Get("/api/sinch/contacts")]
    Task<List<SinchContactResponse>> GetSinchContactsAsync();

    /// <summary>
    /// Lists configurations, with no parameters.
    /// </summary>
    [Get("/api/sinch/configurations")]
    Task<List<SinchConfigurationResponse>> GetSinchConfigurationsAsync();

    // ── Remote config ────────────────────────────────────

    [Get("/api/app/remote-config")]
    Task<RemoteConfigResponse> GetRemoteConfigAsync();

    /// <summary>
    /// api_token is a query parameter, so its value is part of the request URL.
    /// </summary>
    [Get("/api/app/metabase/auth")]
    Task<MetabaseAuthResponse> GetMetabaseAuthAsync([Query] string api_token);

    // ── Forms ──────────────────────────────────────────

    [Get("/api/forms")]
    Task<List<FormApiResponse>> GetFormsAsync([Query] string status = "Active");

    /// <summary>
    /// Cursor is omitted when null, and per_page is always sent, as 500 by default.
    /// </summary>
    [Get("/api/app/forms/{formId}/responses")]
    Task<FormSubmissionPageResponse> GetFormResponsesAsync(int formId, [Query] string? cursor = null, [Query] int per_page = 500);

    /// <summary>
    /// The body is typed as object, so any answer shape can be posted. Submissions are keyed by
    /// form id.
    /// </summary>
    [Post("/api/app/forms/{formId}/responses")]
    Task<FormSubmissionApiResponse> SubmitFormResponseAsync(int formId, [Body] object data);

    /// <summary>
    /// Updates address the response id alone, without the form id used when submitting.
    /// </summary>
    [Patch("/api/app/forms/responses/{responseId}")]
    Task<FormSubmissionApiResponse> UpdateFormResponseAsync(int responseId, [Body] object data);

    // ── Log bulk upload ────────────────────────────────

    [Post("/api/app/logs/bulk-upload")]
    [Headers("Content-Type: application/x-ndjson")]
    Task PostLogBulkUploadAsync([Body] HttpContent jsonlBody);

    // ── PDF Bookmarks ──────────────────────────────────

    [Get("/api/user/pdf-bookmarks")]
    Task<List<UserPdfBookmarkResponse>> GetPdfBookmarksAsync();

    /// <summary>
    /// The presentation id fills the path, and the bookmark details go in the body.
    /// </summary>
    [Post("/api/user/pdf-bookmarks/{presentationId}")]
    Task<UserPdfBookmarkResponse> CreatePdfBookmarkAsync(int presentationId, [Body] UserPdfBookmarkCreateRequest request);

    /// <summary>
    /// Both path segments identify the bookmark, and nutrientIdentifier is substituted as text.
    /// </summary>
    [Delete("/api/user/pdf-bookmarks/{presentationId}/{nutrientIdentifier}")]
    Task DeletePdfBookmarkAsync(int presentationId, string nutrientIdentifier);

    // ── Playlists ──

    [Get("/api/app/playlists")]
    Task<List<PlaylistResponse>> GetPlaylistsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Create and copy share PlaylistWriteRequest.
    /// </summary>
    [Post("/api/app/playlists")]
    Task<PlaylistResponse> CreatePlaylistAsync(
        [Body] PlaylistWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Playlists are addressed by a string UUID. The rename returns no body.
    /// </summary>
    [Put("/api/app/playlists/{playlistUuid}")]
    Task RenamePlaylistAsync(
        string playlistUuid,
        [Body] PlaylistRenameRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes by UUID, and the token only cancels the call.
    /// </summary>
    [Delete("/api/app/playlists/{playlistUuid}")]
    Task DeletePlaylistAsync(string playlistUuid, CancellationToken cancellationToken = default);

    /// <summary>
    /// The copy is posted under the source playlist's UUID, and the new playlist comes back.
    /// </summary>
    [Post("/api/app/playlists/{playlistUuid}/copy")]
    Task<PlaylistResponse> CopyPlaylistAsync(
        string playlistUuid,
        [Body] PlaylistWriteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The presentation to add is named in the body, not the path.
    /// </summary>
    [Post("/api/app/playlists/{playlistUuid}/presentations")]
    Task AddPlaylistPresentationAsync(
        string playlistUuid,
        [Body] PlaylistAddPresentationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The presentation id is in the path here, unlike the add call.
    /// </summary>
    [Delete("/api/app/playlists/{playlistUuid}/presentations/{presentationId}")]
    Task RemovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A PUT whose body carries the move details for the presentation named in the path.
    /// </summary>
    [Put("/api/app/playlists/{playlistUuid}/presentations/{presentationId}/move")]
    Task MovePlaylistPresentationAsync(
        string playlistUuid,
        int presentationId,
        [Body] PlaylistMoveRequest request,
        CancellationToken cancellationToken = default);

    // ── Help Scout ──────────────────────────────────────

    [Post("/api/helpscout/conversations")]
    Task<HelpScoutConversationResponse> CreateHelpScoutConversationAsync(
        [Body] HelpScoutConversationRequest request);

    // ── OCR Contact Scanner ──────────

    [Multipart]
    [Post("/api/ocr/identify-contact")]
    Task<ScannedContactSubmitResponse> IdentifyContactAsync(
        [AliasAs("file")] StreamPart file,
        [AliasAs("language")] string? language = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Cursor paging over scanned contacts, 500 per page by default, with cursor omitted when null.
    /// </summary>
    [Get("/api/scanned-contacts")]
    Task<ScannedContactListResponse> GetScannedContactsAsync(
        [Query] int per_page = 500,
        [Query] string? cursor = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches one scanned contact by id.
    /// </summary>
    [Get("/api/scanned-contacts/{id}")]
    Task<ScannedContactResponse> GetScannedContactAsync(
        int id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A dictionary body sends only the keys the caller puts in, so fields can be updated one by
    /// one. A key mapped to null is sent as a JSON null.
    /// </summary>
    [Patch("/api/scanned-contacts/{id}")]
    Task<ScannedContactResponse> PatchScannedContactAsync(
        int id,
        [Body] Dictionary<string, object?> body,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a scanned contact by id, with no body.
    /// </summary>
    [Delete("/api/scanned-contacts/{id}")]
    Task DeleteScannedContactAsync(
        int id,
        CancellationToken cancellationToken = default);
}
