/*
 * Holds the display data for one picker card, with selection as its only observable value, and
 * groups cards into the rows that the picker grid renders.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZaltaNix.ViewModels;

public sealed partial class SendEmailComposeMultiSelectItem : ObservableObject
{
    public int Id { get; }
    public string Title { get; }
    public string? Subtitle { get; }
    public string? ThumbnailUrl { get; }
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

    [ObservableProperty]
    private bool _isSelected;

    public SendEmailComposeMultiSelectItem(int id, string title, string? subtitle, string? thumbnailUrl,
        bool isSelected)
    {
        Id = id;
        // A null title becomes empty so that the base picker's search can call Contains on it.
        Title = title ?? string.Empty;
        Subtitle = subtitle;
        ThumbnailUrl = thumbnailUrl;
        _isSelected = isSelected;
    }
}

public sealed class SendEmailComposeMultiSelectRow
{
    public SendEmailComposeMultiSelectRow(
        IReadOnlyList<SendEmailComposeMultiSelectItem> items)
    {
        Items = items;
    }

    public IReadOnlyList<SendEmailComposeMultiSelectItem> Items { get; }
}
