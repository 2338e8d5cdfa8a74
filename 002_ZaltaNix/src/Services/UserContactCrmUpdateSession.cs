/*
 * Runs one contact download, first waiting for a CRM team sync when a team is found, and reports
 * progress through the Changed event. Callers supply the lookup, wait, download and error steps,
 * so this class only sequences them and tracks state. Cancellation at any checkpoint ends the run
 * quietly, and the finally block always resets the running flags.
 */
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

internal sealed class UserContactCrmUpdateSession {
    public event Action? Changed;

    public string DisplayName {
        get;
        private set;
    } = "CRM";
    public bool IsRunning {
        get;
        private set;
    }
    public bool IsSyncing {
        get;
        private set;
    }
    public bool DidDownload {
        get;
        private set;
    }

    public async Task RunAsync(
        Func<CancellationToken, Task<UserContactCrmTeam?>> findTeam,
        Func<UserContactCrmTeam, CancellationToken, Task<UserContactCrmSyncResult>> wait,
        Func<CancellationToken, Task> download,
        Action<string> presentError,
        CancellationToken cancellationToken) {
        // A second call during a run returns at once; it neither waits for nor joins the first
        // run.
        if (IsRunning) {
            return;
        }
        IsRunning = true;
        DidDownload = false;
        Notify();
        try {
            if (cancellationToken.IsCancellationRequested) {
                return;
            }

            UserContactCrmTeam? team;
            try {
                team = await findTeam(cancellationToken);
            } catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
                return;
            }
            if (cancellationToken.IsCancellationRequested) {
                return;
            }
            // With no team found, the sync wait is skipped and the download runs directly.
            if (team == null) {
                await download(cancellationToken);
                DidDownload = true;
                return;
            }

            DisplayName = team.DisplayName;
            IsSyncing = true;
            Notify();
            var syncResult = await wait(team, cancellationToken);
            // A Stop follow-up or a cancellation ends the run without downloading, so DidDownload
            // stays false.
            if (cancellationToken.IsCancellationRequested || syncResult.FollowUp == UserContactCrmSyncFollowUp.Stop) {
                return;
            }
            var alert = UserContactCrmSyncRules.Trimmed(syncResult.Alert);
            if (alert != null) {
                presentError(alert);
            }
            IsSyncing = false;
            Notify();
            if (cancellationToken.IsCancellationRequested) {
                return;
            }
            await download(cancellationToken);
            DidDownload = true;
        } catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) {
        } finally {
            // Other exceptions still propagate after this cleanup. DisplayName is not reset, so it
            // keeps the last team's name.
            IsRunning = false;
            IsSyncing = false;
            Notify();
        }
    }

    void Notify() {
        Changed?.Invoke();
    }
}
