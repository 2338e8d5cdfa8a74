/*
 * Wraps one template response as a selectable grid card, working out its display subject and
 * caption once in the constructor, and groups cards into a row whose items live in an observable
 * collection.
 */
using System;
using System.Collections.Generic;
using ZaltaNix.Models.Responses;
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Helpers;

namespace ZaltaNix.ViewModels;

/// <summary>Grid cell view-model for choosing the email template.</summary>
public sealed partial class SendEmailComposeTemplateCardItem : ObservableObject
{
    public SendEmailComposeTemplateCardItem(ShareTemplateResponse template)
    {
        Template = template ?? throw new ArgumentNullException(nameof(template));
        DisplaySubject = SendEmailComposeTemplateBrowserCopy.DisplaySubject(template.Subject);
        // The caption is built from the brand name and expiry, with null passed for the third
        // argument.
        Caption = SendEmailComposeTemplateBrowserCopy.FormatCaption(
            template.EffectiveBrandName,
            template.ExpiresAt,
            null);
    }

    public ShareTemplateResponse Template { get; }
    public int Id => Template.Id;
    public string Name => Template.Name;
    public string? ScreenshotUrl => Template.ScreenshotUrl;
    public bool IsFeatured => Template.IsFeatured;
    public string DisplaySubject { get; }
    public string Caption { get; }

    /// <summary>
    /// The only property here that raises change notifications; all other values are fixed when the
    /// card is built.
    /// </summary>
    [ObservableProperty]
    public partial bool IsSelected { get; set; }
}

/// <summary>One row of cards in the template grid.</summary>
public sealed class SendEmailComposeTemplateCardRow
{
    public SendEmailComposeTemplateCardRow(IEnumerable<SendEmailComposeTemplateCardItem> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // The items are copied into a new collection, so later changes to it do not touch the
        // source sequence.
        Items = new System.Collections.ObjectModel.ObservableCollection<SendEmailComposeTemplateCardItem>(items);
    }

    public System.Collections.ObjectModel.ObservableCollection<SendEmailComposeTemplateCardItem> Items { get; }
}
