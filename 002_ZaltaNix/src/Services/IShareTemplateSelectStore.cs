using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>Cached placeholders and subject lines for one template.</summary>
public interface IShareTemplateSelectStore
{
    /// <summary>Load cached custom placeholders, or fetch and persist when the cache is empty.</summary>
    Task<List<ShareTemplateCustomTagResponse>> GetCustomTagsAsync(int templateId, CancellationToken ct = default);

    /// <summary>Force fetch from the API and replace the cache for this template.</summary>
    Task<List<ShareTemplateCustomTagResponse>> RefreshCustomTagsAsync(int templateId, CancellationToken ct = default);

    /// <summary>Load cached subject lines, or fetch and persist when the cache is empty.</summary>
    Task<List<ShareTemplateSubjectLineResponse>> GetSubjectLinesAsync(int templateId, CancellationToken ct = default);

    /// <summary>Force fetch subject lines from the API and replace the cache for this template.</summary>
    Task<List<ShareTemplateSubjectLineResponse>> RefreshSubjectLinesAsync(int templateId, CancellationToken ct = default);
}
