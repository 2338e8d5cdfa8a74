using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Refit;

namespace ZaltaNix.Contracts.Api
{
    /// <summary>
    /// Unified Refit client interface for the ZaltaNix desktop application.
    /// </summary>
    public interface IZaltaNixApi
    {
        // ===================== Sinch Conversations =====================

        #region Sinch Conversations

        [Post("/api/sinch/conversations")]
        Task<SinchConversationResponse> CreateConversationAsync([Body] SinchCreateConversationRequest request);

        /// <summary>
        /// Refit fills {conversationId} from the parameter of the same name, so renaming either
        /// side breaks the route.
        /// </summary>
        [Get("/api/sinch/conversations/{conversationId}")]
        Task<SinchConversationResponse> GetConversationAsync(int conversationId);

        /// <summary>
        /// Returns every message of the conversation in one list; no paging parameters are sent.
        /// </summary>
        [Get("/api/sinch/conversations/{conversationId}/messages")]
        Task<List<SinchMessageResponse>> GetMessagesAsync(int conversationId);

        /// <summary>
        /// conversationId goes into the path and request is serialized as the JSON body.
        /// </summary>
        [Post("/api/sinch/conversations/{conversationId}/messages")]
        Task<SinchMessageResponse> SendMessageAsync(int conversationId, [Body] SinchSendMessageRequest request);

        /// <summary>
        /// PATCH with no body; the server's updated conversation comes back.
        /// </summary>
        [Patch("/api/sinch/conversations/{conversationId}/mark-as-read")]
        Task<SinchConversationResponse> MarkAsReadAsync(int conversationId);

        #endregion

        // ===================== Sinch Templates (Legacy) =====================

        #region Sinch Templates

        [Get("/api/user/sinch/templates")]
        Task<List<SinchTemplateResponse>> GetTemplatesAsync();

        /// <summary>
        /// templateId fills the path; the request body supplies the values used to render the
        /// template.
        /// </summary>
        [Post("/api/sinch/templates/{templateId}/render")]
        Task<SinchRenderTemplateResponse> RenderTemplateAsync(int templateId, [Body] SinchRenderTemplateRequest request);

        #endregion

        // ===================== Sinch Contacts & Configurations =====================

        #region Sinch Contacts & Configurations

        [Get("/api/sinch/contacts")]
        Task<List<SinchContactResponse>> GetSinchContactsAsync();

        /// <summary>
        /// Like the contacts call, this takes no filters and returns the whole list.
        /// </summary>
        [Get("/api/sinch/configurations")]
        Task<List<SinchConfigurationResponse>> GetSinchConfigurationsAsync();

        #endregion

        // ===================== Remote Feature Flags =====================

        #region Remote Config

        /// <summary>
        /// Gets the remote feature flag configuration for the current account and plan.
        /// </summary>
        [Get("/api/app/remote-config")]
        Task<RemoteConfigResponse> GetRemoteConfigAsync();

        #endregion

        // ===================== Metabase =====================

        #region Metabase

        /// <summary>
        /// Gets a signed Metabase embed URL for the authenticated user.
        /// </summary>
        /// <param name="api_token">Access token passed as a query parameter.</param>
        [Get("/api/app/metabase/auth")]
        Task<MetabaseAuthResponse> GetMetabaseAuthAsync(string api_token);

        #endregion

        // ===================== Forms & Surveys =====================

        #region Forms & Surveys

        /// <summary>
        /// Lists the forms on the account with the given status.
        /// </summary>
        [Get("/api/forms")]
        Task<List<FormApiResponse>> GetFormsAsync(string? status = "active");

        /// <summary>
        /// Gets cursor-paginated form submissions for the specified form.
        /// Pass the cursor from the previous response to fetch subsequent pages.
        /// </summary>
        [Get("/api/app/forms/{formId}/responses")]
        Task<FormSubmissionPageResponse> GetFormResponsesAsync(int formId, string? cursor = null, int per_page = 100);

        #endregion
    }
}
