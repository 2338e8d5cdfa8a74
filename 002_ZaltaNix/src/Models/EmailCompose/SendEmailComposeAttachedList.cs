/*
 * Immutable recipient-list chip that can be built directly or copied from an EmailListEntity, and
 * derives its visible label and remove-button automation name from Name and SubscriberCount.
 * Equality and hashing use all four fields together, so two instances with the same values count
 * as the same chip.
 */
using System;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// Recipient list chip in the Send Email window.
/// </summary>
public sealed class SendEmailComposeAttachedList : IEquatable<SendEmailComposeAttachedList>
{
    public SendEmailComposeAttachedList(
        int id,
        string name,
        int subscriberCount = 0,
        string? description = null)
    {
        Id = id;
        // A null name becomes empty, so ChipLabel and RemoveAutomationName never contain a null.
        Name = name ?? string.Empty;
        SubscriberCount = subscriberCount;
        Description = description;
    }

    public int Id { get; }

    public string Name { get; }

    public int SubscriberCount { get; }

    public string? Description { get; }

    /// <summary>
    /// Example: Name "Leads" with 12 subscribers gives "Leads (12)", while a count of zero or below
    /// shows just "Leads".
    /// </summary>
    public string ChipLabel =>
        SubscriberCount > 0 ? $"{Name} ({SubscriberCount})" : Name;

    public string RemoveAutomationName => $"Remove {Name}";

    public static SendEmailComposeAttachedList FromEntity(EmailListEntity entity) =>
        new(entity.Id, entity.Name, entity.SubscriberCount, entity.EmailListDescription);

    /// <summary>
    /// A changed subscriber count or description makes an otherwise identical list unequal, not
    /// just a different Id.
    /// </summary>
    public bool Equals(SendEmailComposeAttachedList? other) =>
        other is not null
        && Id == other.Id
        && Name == other.Name
        && SubscriberCount == other.SubscriberCount
        && Description == other.Description;

    public override bool Equals(object? obj) => Equals(obj as SendEmailComposeAttachedList);

    public override int GetHashCode() => HashCode.Combine(Id, Name, SubscriberCount, Description);
}
