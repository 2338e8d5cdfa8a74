/*
 * Declares a single cancelable asynchronous sign-out operation.
 */
namespace ZaltaNix.Contracts;

public interface ISessionSignOut
{
    Task SignOutAsync(CancellationToken cancellationToken = default);
}
