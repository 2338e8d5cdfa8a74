/*
 * Tracks one slot per integer id, whose phase moves among Pending, Updating and PendingPromote.
 * TryBeginUpdating claims an id for a run and hands back a generation and cancellation source. The
 * worker polls StillCurrent with both and ends with FinishUpdating, so a run overtaken by Remove,
 * Stop, Reset or a newer begin finds itself stale. Replacing or removing a slot cancels and
 * disposes its source through DisposeCts. Banner queries count only Updating and Pending, while
 * PendingPromote ids are listed separately.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ZaltaNix.Services;

/// <summary>Per-machine lifecycle of one staged MSI (download → Pending → Updating).</summary>
internal sealed class StagedUpdateBook
{
    private readonly ConcurrentDictionary<int, StagedUpdateSlot> _slots = new();
    /// <summary>
    /// Shared by all ids and only raised by Interlocked.Increment, so issued generations start at 1
    /// and never repeat within one instance.
    /// </summary>
    private ulong _generation;

    public bool HasActiveBanners
    {
        get
        {
            foreach (var slot in _slots.Values)
            {
                if (slot.Phase is StagedUpdatePhase.Updating or StagedUpdatePhase.Pending)
                    return true;
            }

            return false;
        }
    }

    public bool IsUpdating(int id) =>
        _slots.TryGetValue(id, out var slot) && slot.Phase == StagedUpdatePhase.Updating;

    public bool IsPending(int id) =>
        _slots.TryGetValue(id, out var slot) && slot.Phase == StagedUpdatePhase.Pending;

    public bool IsPendingPromote(int id) =>
        _slots.TryGetValue(id, out var slot) && slot.Phase == StagedUpdatePhase.PendingPromote;

    public bool IsShowingBanner(int id) => IsUpdating(id) || IsPending(id);

    public double GetProgress(int id) =>
        _slots.TryGetValue(id, out var slot) && slot.Phase == StagedUpdatePhase.Updating
            ? slot.Progress
            : 0;

    public IReadOnlyCollection<int> BannerPresentationIds
    {
        get
        {
            List<int>? list = null;

            foreach (var pair in _slots)
            {
                if (pair.Value.Phase is not (StagedUpdatePhase.Updating or StagedUpdatePhase.Pending))
                    continue;

                // The list is allocated lazily, so an idle book returns the shared empty array
                // without allocating.
                list ??= [];
                list.Add(pair.Key);
            }

            return list ?? (IReadOnlyCollection<int>)Array.Empty<int>();
        }
    }

    public IEnumerable<int> PendingPromoteIds
    {
        get
        {
            foreach (var pair in _slots)
            {
                if (pair.Value.Phase == StagedUpdatePhase.PendingPromote)
                    yield return pair.Key;
            }
        }
    }

    public void SetPending(int id) =>
        Replace(id, new StagedUpdateSlot { Phase = StagedUpdatePhase.Pending });

    /// <summary>
    /// Unlike SetPending, this keeps the existing slot with its generation and source. A run
    /// already in flight still passes StillCurrent, and its FinishUpdating releases the source but
    /// leaves the slot Pending.
    /// </summary>
    public void MarkPending(int id)
    {
        if (_slots.TryGetValue(id, out var slot))
            slot.Phase = StagedUpdatePhase.Pending;
        else
            SetPending(id);
    }

    public void Remove(int id)
    {
        if (_slots.TryRemove(id, out var slot))
            DisposeCts(slot);
    }

    /// <summary>Start download work; cancels any in-flight verify and bumps generation.</summary>
    public bool TryBeginUpdating(int id, out ulong generation, out CancellationTokenSource cts)
    {
        cts = new CancellationTokenSource();
        generation = Interlocked.Increment(ref _generation);

        var next = new StagedUpdateSlot
        {
            Phase = StagedUpdatePhase.Updating,
            Generation = generation,
            Cts = cts,
        };

        // An Updating or PendingPromote slot blocks a new run, while a Pending slot is swapped for
        // the new one.
        if (_slots.TryGetValue(id, out var before))
        {
            if (before.Phase is StagedUpdatePhase.Updating or StagedUpdatePhase.PendingPromote)
            {
                cts.Dispose();
                generation = 0;
                cts = null!;
                return false;
            }

            // TryUpdate compares against the slot read above, so a concurrent change in between
            // makes this call fail rather than overwrite it.
            if (!_slots.TryUpdate(id, next, before))
            {
                cts.Dispose();
                generation = 0;
                cts = null!;
                return false;
            }

            // The old source is cancelled only after the swap succeeds, so a losing caller never
            // cancels the winner's run.
            DisposeCts(before);
            return true;
        }

        // Fails if another thread added the id after the lookup above; the unused source is then
        // disposed.
        if (_slots.TryAdd(id, next))
            return true;

        cts.Dispose();
        generation = 0;
        cts = null!;
        return false;
    }

    public void SetProgress(int id, double value)
    {
        if (_slots.TryGetValue(id, out var slot) && slot.Phase == StagedUpdatePhase.Updating)
            slot.Progress = value;
    }

    public bool StillCurrent(int id, ulong generation, CancellationToken token) =>
        !token.IsCancellationRequested &&
        _slots.TryGetValue(id, out var slot) &&
        slot.Generation == generation;

    public void MarkPendingPromote(int id)
    {
        // The generation is kept, so the finishing run's FinishUpdating matches it but leaves the
        // slot in place because its phase is no longer Updating.
        if (_slots.TryGetValue(id, out var slot))
            slot.Phase = StagedUpdatePhase.PendingPromote;
        else
            _slots[id] = new StagedUpdateSlot { Phase = StagedUpdatePhase.PendingPromote };
    }

    /// <summary>Verify/copy finished; clear Updating unless a newer slot replaced it.</summary>
    public void FinishUpdating(int id, ulong generation)
    {
        // For example, if run 5 finishes after run 6 took the id, the generations differ and
        // nothing changes.
        if (!_slots.TryGetValue(id, out var slot) || slot.Generation != generation)
            return;

        DisposeCts(slot);
        slot.Progress = 0;

        if (slot.Phase == StagedUpdatePhase.Updating)
            _slots.TryRemove(id, out _);
    }

    public void Stop(int id, bool requeue)
    {
        Remove(id);
        if (requeue)
            SetPending(id);
    }

    public void Reset()
    {
        foreach (var slot in _slots.Values)
            DisposeCts(slot);
        _slots.Clear();
    }

    private void Replace(int id, StagedUpdateSlot next)
    {
        // The old slot is removed and cancelled before the new one is stored, so a worker holding
        // it sees its token cancelled.
        if (_slots.TryRemove(id, out var old))
            DisposeCts(old);

        _slots[id] = next;
    }

    private static void DisposeCts(StagedUpdateSlot slot)
    {
        var cts = slot.Cts;
        if (cts is null)
            return;

        // The field is cleared before Cancel, so a second call on the same slot returns early and
        // never disposes twice.
        slot.Cts = null;
        try
        {
            cts.Cancel();
        }
        catch
        {
            // Best-effort cooperative cancellation.
        }

        cts.Dispose();
    }
}
