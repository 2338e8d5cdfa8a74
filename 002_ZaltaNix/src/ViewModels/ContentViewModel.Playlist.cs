/*
 * Handles the playlist commands of the content view: creating, renaming, copying and deleting
 * playlists, adding, removing and reordering the open playlist's presentations, and choosing which
 * playlists a presentation belongs to. Most commands first check that a personal playlist is open,
 * then open a modal window that calls back into this class for each edit while it is shown. Every
 * write runs through RunPlaylistEditAsync, which holds a shared gate and raises a depth counter
 * for the duration, and is followed by a sync flush when the device is connected. After a window
 * closes, the grid is reloaded from the database only if that window reports a change.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.Views.Content;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentViewModel
{
    /// <summary>
    /// Raises change notifications for the computed playlist toolbar properties in one call, so
    /// every binding that depends on them re-reads its value together.
    /// </summary>
    private void NotifyPlaylistEdits()
    {
        OnPropertyChanged(nameof(ShowPlaylistNew));
        OnPropertyChanged(nameof(ShowPlaylistEdits));
        OnPropertyChanged(nameof(ShowPlaylistRemove));
        OnPropertyChanged(nameof(ShowPlaylistActions));
        OnPropertyChanged(nameof(CanReorderPlaylist));
    }

    [RelayCommand]
    private Task NewPlaylistAsync()
    {
        // New mode starts with an empty name and no existing id, so the first save in
        // SaveNameAsync takes the create branch.
        return ShowNameDialogAsync(PlaylistNameWindow.Mode.New, string.Empty, null);
    }

    [RelayCommand]
    private Task RenamePlaylistAsync()
    {
        // Only an open personal playlist can be renamed; otherwise the command does nothing and
        // returns an already completed task.
        if (_currentPlaylistLocalId is not { } id || !_currentPlaylistIsPersonal)
        {
            return Task.CompletedTask;
        }

        // A null current name falls back to "Playlist" as the text shown in the dialog.
        return ShowNameDialogAsync(
            PlaylistNameWindow.Mode.Rename,
            _currentPlaylistName ?? "Playlist",
            id);
    }

    [RelayCommand]
    private Task CopyPlaylistAsync()
    {
        if (_currentPlaylistLocalId is not { } id || !_currentPlaylistIsPersonal)
        {
            return Task.CompletedTask;
        }

        var name = _currentPlaylistName ?? "Playlist";
        // The suggested copy name comes from a localized format string applied to the current
        // name, and the source id is passed on so the save copies from it.
        return ShowNameDialogAsync(
            PlaylistNameWindow.Mode.Copy,
            Strings.Format("Playlist_CopySuggested", name),
            id);
    }

    [RelayCommand]
    private async Task DeletePlaylistAsync()
    {
        if (_currentPlaylistLocalId is not { } localId || !_currentPlaylistIsPersonal)
        {
            return;
        }

        var name = _currentPlaylistName ?? "Playlist";
        // The prompt is marked destructive; if the user declines, the method returns before
        // anything is changed.
        var confirmed = await _dialogs.ConfirmAsync(
            name,
            Strings.Format("Playlist_DeleteMessage", name),
            Strings.Common_Delete,
            destructive: true);
        if (!confirmed)
        {
            return;
        }

        // The whole sequence runs under the edit gate: delete, move the view to the playlists
        // folder, rebuild the tree, flush, then reload. A failure at any step skips the remaining
        // steps, is logged, and is shown as an alert rather than thrown.
        await RunPlaylistEditAsync(async () =>
        {
            try
            {
                await _playlistEditor.DeleteAsync(localId);
                await NavigateToPlaylistFolderAsync(PlaylistFolderIdentity.PlaylistsFolderId);
                await RebuildFolderTreeAsync();
                await FlushIfOnlineAsync();
                await ReloadFromDbAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Playlist delete failed for {PlaylistId}", localId);
                await _dialogs.AlertAsync(
                    Strings.Playlist_CouldNotUpdate,
                    Strings.Playlist_CouldNotDelete);
            }
        });
    }

    /// <summary>"Add" button — adds presentations to the open playlist.</summary>
    [RelayCommand]
    private async Task AddPlaylistPresentationsAsync()
    {
        if (_currentPlaylistLocalId is not { } localId || !_currentPlaylistIsPersonal)
        {
            return;
        }

        IReadOnlyList<PlaylistAddRow> rows;
        try
        {
            // Addable rows are loaded before the window opens; a PlaylistEditException is shown
            // with its own mapped message, and any other error is logged and shown as a generic
            // load failure.
            rows = await _playlistEditor.AddablePresentationsAsync(localId);
        }
        catch (PlaylistEditException ex)
        {
            await _dialogs.AlertAsync(
                Strings.Playlist_CouldNotUpdate,
                PlaylistEditMessages.For(ex));
            return;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist add list failed for {PlaylistId}", localId);
            await _dialogs.AlertAsync(
                Strings.Playlist_CouldNotUpdate,
                Strings.Playlist_CouldNotLoad);
            return;
        }

        // Each pick in the window calls AddToOpenPlaylistAsync, so additions are saved one at a
        // time while the dialog is still open, always to the playlist id captured when the command
        // started.
        var window = new PlaylistAddPickerWindow(
            rows,
            presentationId => AddToOpenPlaylistAsync(localId, presentationId))
        {
            Owner = OwnerWindow,
        };
        window.ShowDialog();
        // The grid is reloaded only if the window reports that at least one presentation was
        // added.
        if (window.AddedAny)
        {
            await ReloadFromDbAsync();
        }
    }

    /// <summary>"Order" button — drag the open playlist's cards into a new order.</summary>
    [RelayCommand]
    private async Task ReorderPlaylistAsync()
    {
        // Both the reorder permission and an open playlist id are required; either missing makes
        // the command a no-op.
        if (!CanReorderPlaylist || _currentPlaylistLocalId is not { } localId)
        {
            return;
        }

        // Rows come from the cards currently in the grid, in their displayed order, not from a
        // fresh database read.
        var rows = Presentations
            .Select(card => new PlaylistReorderRow(card.Id, card.Name))
            .ToList();
        // Each drag calls MoveOpenPlaylistAsync with the card's new index, so every move is saved
        // as it happens.
        var window = new PlaylistReorderWindow(
            rows,
            (presentationId, newIndex) => MoveOpenPlaylistAsync(localId, presentationId, newIndex))
        {
            Owner = OwnerWindow,
        };
        window.ShowDialog();
        if (window.Changed)
        {
            await ReloadFromDbAsync();
        }
    }

    [RelayCommand]
    private Task AddPresentationToPlaylist(PresentationEntity? presentation)
    {
        // Nothing happens when no presentation is passed or playlists are disabled.
        if (presentation is null || !_playlistsEnabled)
        {
            return Task.CompletedTask;
        }

        return ShowPlaylistMembershipAsync(presentation, OwnerWindow);
    }

    public Task ShowPlaylistMembershipAsync(PresentationEntity presentation, Window? owner)
    {
        // A null owner falls back to this view model's OwnerWindow.
        return ShowMembershipAsync(presentation, owner ?? OwnerWindow);
    }

    public async Task RemoveFromPlaylistAsync(PresentationEntity presentation)
    {
        if (presentation is null || _currentPlaylistLocalId is not { } localId || !_currentPlaylistIsPersonal)
        {
            return;
        }

        try
        {
            // Remove and flush run under the edit gate; exceptions thrown inside pass out through
            // RunPlaylistEditAsync to the catches below, which also skips the reload.
            await RunPlaylistEditAsync(async () =>
            {
                await _playlistEditor.RemoveAsync(localId, presentation.Id);
                await FlushIfOnlineAsync();
            });
            // The reload runs after the gate has been released.
            await ReloadFromDbAsync();
        }
        catch (PlaylistEditException ex)
        {
            await _dialogs.AlertAsync(
                Strings.Playlist_CouldNotUpdate,
                PlaylistEditMessages.For(ex));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Remove from playlist failed for {PresentationId}", presentation.Id);
            await _dialogs.AlertAsync(
                Strings.Playlist_CouldNotUpdate,
                Strings.Playlist_CouldNotRemove);
        }
    }

    private async Task ShowNameDialogAsync(PlaylistNameWindow.Mode mode, string initialName, int? existingLocalId)
    {
        // One save state is created per dialog and shared by every save from that window, so
        // repeated saves in New or Copy mode act on the playlist made by the first save instead of
        // creating another.
        var saveState = new PlaylistNameSaveState();
        var window = new PlaylistNameWindow(mode, initialName, name => SaveNameAsync(mode, existingLocalId, name, saveState))
        {
            Owner = OwnerWindow,
        };
        window.ShowDialog();
    }

    private async Task SaveNameAsync(
        PlaylistNameWindow.Mode mode,
        int? existingLocalId,
        string name,
        PlaylistNameSaveState saveState)
    {
        await RunPlaylistEditAsync(async () =>
        {
            var localId = 0;
            // Rename mode, or any save after New or Copy has already written, becomes a rename.
            // Example: in New mode, saving "A" creates id 12 and sets Wrote; saving "B" in the
            // same window renames 12 to "B".
            if (mode == PlaylistNameWindow.Mode.Rename || saveState.Wrote)
            {
                localId = saveState.Wrote ? saveState.LocalId : existingLocalId ?? 0;
                await _playlistEditor.RenameAsync(localId, name);
            }
            else if (mode == PlaylistNameWindow.Mode.Copy)
            {
                var created = await _playlistEditor.CopyAsync(existingLocalId ?? 0, name);
                localId = created.Id;
                saveState.LocalId = localId;
                saveState.Wrote = true;
            }
            else
            {
                var created = await _playlistEditor.CreateAsync(name);
                localId = created.Id;
                saveState.LocalId = localId;
                saveState.Wrote = true;
            }

            // The flush sits in a try so that the refresh in finally runs even when the flush
            // throws; a flush error still propagates after the refresh, while refresh errors are
            // only logged and never replace it.
            try
            {
                await FlushIfOnlineAsync();
            }
            finally
            {
                try
                {
                    // Rename refreshes the current view; New and Copy navigate to the playlist
                    // that was just written.
                    if (mode == PlaylistNameWindow.Mode.Rename)
                    {
                        await ReloadFromDbAsync();
                    }
                    else
                    {
                        await OpenEditedPlaylistAsync(localId);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Playlist refresh after save failed for {PlaylistId}", localId);
                }
            }
        });
    }

    private async Task ShowMembershipAsync(PresentationEntity presentation, Window? owner)
    {
        if (!_playlistsEnabled)
        {
            return;
        }

        IReadOnlyList<PlaylistMembershipRow> rows;
        try
        {
            // Membership rows are loaded before the window opens; any failure is logged and shown
            // as a generic load failure.
            rows = await _playlistEditor.MembershipAsync(presentation.Id);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist membership load failed for {PresentationId}", presentation.Id);
            await _dialogs.AlertAsync(
                Strings.Playlist_CouldNotUpdate,
                Strings.Playlist_CouldNotLoad);
            return;
        }

        // The window receives three callbacks: toggling one playlist, creating a named playlist
        // that contains this presentation, and re-querying the rows, which calls the editor
        // directly without taking the gate.
        var window = new PlaylistMembershipWindow(
            rows,
            (localId, contains) => ToggleMembershipAsync(localId, presentation.Id, contains),
            (name, state) => SaveMembershipNameAsync(presentation.Id, name, state),
            async () => await _playlistEditor.MembershipAsync(presentation.Id))
        {
            Owner = owner,
        };

        if (owner is not null)
        {
            // The window matches the owner's height but is never shorter than 480; for example an
            // owner 720 tall gives 720, one 300 tall gives 480.
            window.Height = Math.Max(owner.ActualHeight, 480);
        }

        window.ShowDialog();
        if (window.Changed)
        {
            await ReloadFromDbAsync();
        }
    }

    private Task ToggleMembershipAsync(int localId, int presentationId, bool contains)
    {
        return RunPlaylistEditAsync(async () =>
        {
            // contains is the current membership, so true removes the presentation and false adds
            // it.
            if (contains)
            {
                await _playlistEditor.RemoveAsync(localId, presentationId);
            }
            else
            {
                await _playlistEditor.AddAsync(localId, presentationId);
            }

            await FlushIfOnlineAsync();
        });
    }

    private Task SaveMembershipNameAsync(
        int presentationId,
        string name,
        PlaylistMembershipCreateState state)
    {
        return RunPlaylistEditAsync(async () =>
        {
            // CreateAsync runs only while state.LocalId is null; the first save creates and
            // records the id, and later saves from the same window rename that playlist.
            var localId = state.LocalId ?? (await _playlistEditor.CreateAsync(name)).Id;
            if (state.LocalId is null)
            {
                state.LocalId = localId;
            }
            else
            {
                await _playlistEditor.RenameAsync(localId, name);
            }

            // state.Added ensures the presentation is added to the new playlist only once across
            // repeated saves.
            if (!state.Added)
            {
                await _playlistEditor.AddAsync(localId, presentationId);
                state.Added = true;
            }

            await FlushIfOnlineAsync();
        });
    }

    private Task AddToOpenPlaylistAsync(int localId, int presentationId)
    {
        return RunPlaylistEditAsync(async () =>
        {
            await _playlistEditor.AddAsync(localId, presentationId);
            await FlushIfOnlineAsync();
        });
    }

    private Task MoveOpenPlaylistAsync(int localId, int presentationId, int newIndex)
    {
        return RunPlaylistEditAsync(async () =>
        {
            await _playlistEditor.MoveAsync(localId, presentationId, newIndex);
            await FlushIfOnlineAsync();
        });
    }

    private async Task OpenEditedPlaylistAsync(int localId)
    {
        PlaylistLibrary library;
        try
        {
            // A null user id becomes 0; if the library cannot be loaded, the method falls back to
            // a full reload.
            library = await _dataService.GetPlaylistLibraryAsync(_settings.UserId ?? 0);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist folder refresh failed for {PlaylistId}", localId);
            await ReloadFromDbAsync();
            return;
        }

        // The library's flag switches playlist features on or off before navigating.
        SetPlaylistsEnabled(library.Flag);
        // The folder id comes from the library entry for this playlist, or, when the playlist is
        // not found, is derived from the local id with a null parent.
        var folderId = library.FindByLocalId(localId)?.FolderId
                       ?? PlaylistFolderIdentity.ChildFolderId(null, localId);
        // Only a successful navigation rebuilds the tree and returns; a missing id or a navigation
        // that returns false ends in a full reload.
        if (folderId is { } id && await NavigateToPlaylistFolderAsync(id))
        {
            await RebuildFolderTreeAsync();
            return;
        }

        await ReloadFromDbAsync();
    }

    private async Task FlushIfOnlineAsync()
    {
        // While offline the flush is skipped, so edits are left for a later flush.
        if (!_connectivity.IsConnected)
        {
            return;
        }

        await _playlistSync.FlushAsync();
    }

    private async Task RunPlaylistEditAsync(Func<Task> work)
    {
        // The gate is held for the whole unit of work so playlist edits from commands and window
        // callbacks do not overlap. The depth counter and the gate are both restored in finally
        // even when work throws, and the exception still reaches the caller.
        await _playlistEditGate.WaitAsync();
        Interlocked.Increment(ref _playlistEditDepth);
        try
        {
            await work();
        }
        finally
        {
            Interlocked.Decrement(ref _playlistEditDepth);
            _playlistEditGate.Release();
        }
    }
}
