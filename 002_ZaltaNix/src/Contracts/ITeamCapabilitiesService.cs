/*
 * Declares a single cancelable asynchronous fetch of the team's capabilities.
 */
namespace ZaltaNix.Contracts;

public interface ITeamCapabilitiesService
{
    Task<TeamCapabilities> GetAsync(CancellationToken cancellationToken = default);
}
