/*
 * Tests the library label filter against a catalog faked with DispatchProxy, and the in-memory
 * notification list of AppNotificationService. The fake answers only the two label queries, so any
 * other catalog call throws and fails the test. The label tests reload the filter, rebuild its
 * options and pick names, then check the selection, the button text and which presentation ids
 * pass. The notification tests check ordering, read state, activation and the cap of one hundred
 * entries.
 */
using System.Reflection;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Screens;

/// <summary>
/// The rules behind the label picker (what a picked name does to the library filter) and the
/// notification list (what reading, activating and clearing does).
/// </summary>
public class ContentScreenRulesTests
{
    /// <summary>Serves labels and label memberships; every other catalog query is unused here.</summary>
    public class LabelCatalog : DispatchProxy
    {
        public List<LabelEntity> Labels { get; set; } = [];
        public Dictionary<int, HashSet<int>> Members { get; } = [];

        /// <summary>
        /// Calls are dispatched by method name. The label id indexes Members directly, so asking
        /// for a label not seeded there throws. ToList hands out a copy, so later edits to Labels
        /// show up only on the next reload.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(IPresentationCatalogQueries.GetAllLabelsAsync) => Task.FromResult(Labels.ToList()),
            nameof(IPresentationCatalogQueries.GetPresentationIdsForLabelAsync) => Task.FromResult(Members[(int)args![0]!]),
            _ => throw new NotSupportedException(method.Name),
        };
    }

    private static (ContentLabelFilter Filter, LabelCatalog Catalog) NewFilter()
    {
        // DispatchProxy.Create returns an IPresentationCatalogQueries whose calls go to
        // LabelCatalog.Invoke. The cast through object reaches that proxy instance so its data can
        // be seeded.
        var catalog = DispatchProxy.Create<IPresentationCatalogQueries, LabelCatalog>();
        var fake = (LabelCatalog)(object)catalog;
        fake.Labels = [new LabelEntity { Id = 1, Name = "Cardio" }, new LabelEntity { Id = 2, Name = "Onco" }];
        // Label 1 holds presentations 10 and 11; label 2 holds presentation 20.
        fake.Members[1] = [10, 11];
        fake.Members[2] = [20];
        return (new ContentLabelFilter(catalog), fake);
    }

    [Fact]
    public async Task LabelPicker_APickedLabelFiltersTheLibrary_SameNameAgainOrAnUnknownNameChangesNothing_AllLabelsClears()
    {
        var (filter, _) = NewFilter();
        await filter.ReloadAsync();
        filter.RebuildOptions();
        // The options begin with the All labels entry, followed by the label names. With nothing
        // picked, the button reads Labels.
        Assert.Equal(["All labels", "Cardio", "Onco"], filter.Options);
        Assert.Equal("Labels", filter.ButtonText);

        // Matching ignores case, so "cardio" selects Cardio, which lets 10 through and holds 20
        // back.
        Assert.True(await filter.SelectAsync("cardio"));
        Assert.Equal("Cardio", filter.SelectedOption);
        Assert.Equal("Cardio", filter.ButtonText);
        Assert.True(filter.Allows(10));
        Assert.False(filter.Allows(20));

        // Both calls return false and leave the selection as it was.
        Assert.False(await filter.SelectAsync(" CARDIO "));
        Assert.False(await filter.SelectAsync("Neuro"));
        Assert.Equal("Cardio", filter.SelectedOption);

        // Picking All labels clears the label id, so every presentation passes again and the
        // button returns to Labels.
        Assert.True(await filter.SelectAsync("All labels"));
        Assert.Null(filter.SelectedLabelId);
        Assert.True(filter.Allows(20));
        Assert.Equal("Labels", filter.ButtonText);
    }

    [Fact]
    public async Task LabelPicker_ALabelDeletedSinceItWasPicked_DropsTheFilterOnReload()
    {
        var (filter, catalog) = NewFilter();
        await filter.ReloadAsync();
        Assert.True(await filter.SelectAsync("Onco"));
        Assert.False(filter.Allows(10));

        // Label 2 disappears from the catalog, so the next reload drops the selection, lets 10
        // through again and resets the picker to All labels.
        catalog.Labels.RemoveAll(l => l.Id == 2);
        await filter.ReloadAsync();
        filter.RebuildOptions();

        Assert.False(filter.HasSelectedLabel);
        Assert.True(filter.Allows(10));
        Assert.Equal(["All labels", "Cardio"], filter.Options);
        Assert.Equal("All labels", filter.SelectedOption);
    }

    [Fact]
    public void NotificationList_ActivatingOneMarksOnlyItRead_AndOpensItsPresentation_MarkAllAndClearEmptyTheBadge()
    {
        var service = new AppNotificationService();
        // Each new notification goes to the front, so Deck C comes first and the earliest, Deck A,
        // sits at index 2.
        service.AddDownloadFailed("Deck A", 7);
        service.AddPresentationUpdated("Deck B", 8);
        service.AddPresentationRemoved("Deck C");
        Assert.Equal(3, service.UnreadCount);
        Assert.Equal(["Deck C", "Deck B", "Deck A"], service.Notifications.Select(n => n.PresentationName));

        var failed = service.Notifications[2];
        service.MarkRead(failed.Id);
        // An id that matches nothing is ignored and leaves the unread count at 2.
        service.MarkRead("no-such-id");
        Assert.True(failed.IsRead);
        Assert.Equal(2, service.UnreadCount);
        // The failed download carries presentation id 7 and can open it; the removal notice for
        // Deck C has no presentation to open.
        Assert.True(NotificationActivation.TryGetOpenPresentationId(failed, out var id));
        Assert.Equal(7, id);
        Assert.False(NotificationActivation.TryGetOpenPresentationId(service.Notifications[0], out _));

        service.MarkAllRead();
        Assert.Equal(0, service.UnreadCount);
        service.Clear();
        Assert.Empty(service.Notifications);
    }

    [Fact]
    public void NotificationList_KeepsTheNewestHundred()
    {
        var service = new AppNotificationService();
        // 101 updates go one over the cap, so the oldest, Deck 1, is dropped, leaving Deck 101
        // first and Deck 2 last.
        for (var i = 1; i <= 101; i++)
            service.AddPresentationUpdated($"Deck {i}", i);

        Assert.Equal(100, service.Notifications.Count);
        Assert.Equal("Deck 101", service.Notifications[0].PresentationName);
        Assert.Equal("Deck 2", service.Notifications[^1].PresentationName);
    }
}
