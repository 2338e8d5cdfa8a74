using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>Local template metadata cache: full DB list, recent subset, and on-demand detail for one row.</summary>
public interface IShareTemplateCatalog
{
    /// <summary>All templates for pickers that need catalog order.</summary>
    Task<List<ShareTemplateResponse>> GetAllTemplatesAsync(CancellationToken ct = default);

    /// <summary>Recent templates for the Commonly Used Templates header row.</summary>
    Task<List<ShareTemplateResponse>> GetRecentTemplatesAsync(CancellationToken ct = default);

    /// <summary>Detail for one template; returns null when the row is not in the local DB.</summary>
    Task<ShareTemplateResponse?> GetTemplateAsync(int id, CancellationToken ct = default);

    /// <summary>Pull templates and recent subset again and replace the local rows.</summary>
    Task SyncTemplatesAsync(CancellationToken ct = default);
}
