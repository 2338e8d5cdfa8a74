/*
 * The EF Core context for the local SQLite file, created through the context factory that AppSetup
 * registers with UseSqlite. Each entity type comes into the model through a DbSet property here.
 * OnModelCreating adds what the conventions cannot infer: composite and non-Id keys, one renamed
 * table, one ignored property and the two cascading relationships. Table and column shapes come
 * from the migrations that App runs at startup, so a change to an entity also needs a migration
 * for its columns to reach the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Data;

/// <summary>
/// The app's local SQLite database. Tables are named after the DbSets, except email_lists;
/// columns keep the property names unless an entity names them with [Column]. The full-text
/// tables (presentations_fts, user_contacts_fts, attendees_fts, customers_fts) exist only in the
/// migrations and are queried with raw SQL.
/// </summary>
public class ZaltaNixDbContext : DbContext
{
    /// <summary>
    /// The options carry the SQLite connection set by AddDbContextFactory; the context does no
    /// connection setup of its own.
    /// </summary>
    public ZaltaNixDbContext(DbContextOptions<ZaltaNixDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each property calls Set&lt;T&gt;() on access, so no set is stored on the context, and EF
    /// still discovers the entity type from the property.
    /// </summary>
    public DbSet<TeamEntity> Teams => Set<TeamEntity>();
    public DbSet<UserEntity> Users => Set<UserEntity>();
    public DbSet<UserContactEntity> UserContacts => Set<UserContactEntity>();
    public DbSet<UserContactSearchFilterEntity> UserContactSearchFilters => Set<UserContactSearchFilterEntity>();
    public DbSet<UserContactEmailListMembershipEntity> UserContactEmailListMemberships => Set<UserContactEmailListMembershipEntity>();
    public DbSet<ContactSalutationEntity> ContactSalutations => Set<ContactSalutationEntity>();
    public DbSet<PresentationEntity> Presentations => Set<PresentationEntity>();
    public DbSet<PresentationFileEntity> PresentationFiles => Set<PresentationFileEntity>();
    public DbSet<PresentationBookmarkEntity> PresentationBookmarks => Set<PresentationBookmarkEntity>();
    public DbSet<FolderEntity> Folders => Set<FolderEntity>();
    public DbSet<FolderPresentationCrossRef> FolderPresentations => Set<FolderPresentationCrossRef>();
    public DbSet<LabelEntity> Labels => Set<LabelEntity>();
    public DbSet<PresentationLabelCrossRef> PresentationLabels => Set<PresentationLabelCrossRef>();
    public DbSet<ProductEntity> Products => Set<ProductEntity>();
    public DbSet<PlaylistEntity> Playlists => Set<PlaylistEntity>();
    public DbSet<PlaylistPresentationEntity> PlaylistPresentations => Set<PlaylistPresentationEntity>();
    public DbSet<PlaylistPendingEditEntity> PlaylistPendingEdits => Set<PlaylistPendingEditEntity>();
    public DbSet<EmailListEntity> EmailLists => Set<EmailListEntity>();
    public DbSet<MailcoachSubscriberEntity> MailcoachSubscribers => Set<MailcoachSubscriberEntity>();
    public DbSet<ShareTemplateEntity> ShareTemplates => Set<ShareTemplateEntity>();
    public DbSet<ShareTemplateSubjectLineEntity> ShareTemplateSubjectLines => Set<ShareTemplateSubjectLineEntity>();
    public DbSet<ShareTemplateCustomTagEntity> ShareTemplateCustomTags => Set<ShareTemplateCustomTagEntity>();
    public DbSet<ShareTemplateRecentEntity> ShareTemplateRecent => Set<ShareTemplateRecentEntity>();
    public DbSet<EmailFragmentEntity> EmailFragments => Set<EmailFragmentEntity>();
    public DbSet<EmailFragmentTemplateEntity> EmailFragmentTemplates => Set<EmailFragmentTemplateEntity>();
    public DbSet<EventEntity> Events => Set<EventEntity>();
    public DbSet<AttendeeEntity> Attendees => Set<AttendeeEntity>();
    public DbSet<EventFormEntity> EventForms => Set<EventFormEntity>();
    public DbSet<FormResponseEntity> FormResponses => Set<FormResponseEntity>();
    public DbSet<CustomerEntity> Customers => Set<CustomerEntity>();
    public DbSet<CrmUserEntity> CrmUsers => Set<CrmUserEntity>();
    public DbSet<CrmAddressEntity> CrmAddresses => Set<CrmAddressEntity>();
    public DbSet<CrmSyncStateEntity> CrmSyncState => Set<CrmSyncStateEntity>();
    public DbSet<CustomerDeviceSessionEntity> CustomerDeviceSessions => Set<CustomerDeviceSessionEntity>();
    public DbSet<OAuthTokenEntity> OAuthTokens => Set<OAuthTokenEntity>();
    public DbSet<DeviceSessionEntity> DeviceSessions => Set<DeviceSessionEntity>();
    public DbSet<DeviceEventEntity> DeviceEvents => Set<DeviceEventEntity>();
    /// <summary>
    /// Rows written by the database logger provider, which itself opens contexts from the same
    /// factory.
    /// </summary>
    public DbSet<LogEntryEntity> LogEntries => Set<LogEntryEntity>();
    public DbSet<PresentationSearchEventLocalEntity> PresentationSearchEventsLocal => Set<PresentationSearchEventLocalEntity>();
    public DbSet<PresentationSearchOpenLocalEntity> PresentationSearchOpensLocal => Set<PresentationSearchOpenLocalEntity>();
    public DbSet<UserPdfBookmarkEntity> UserPdfBookmarks => Set<UserPdfBookmarkEntity>();
    public DbSet<UserStorageEntryEntity> UserStorageEntries => Set<UserStorageEntryEntity>();
    public DbSet<LocalStorageEntryEntity> LocalStorageEntries => Set<LocalStorageEntryEntity>();
    public DbSet<ScannedContactEntity> ScannedContacts => Set<ScannedContactEntity>();
    public DbSet<SinchConversationEntity> SinchConversations => Set<SinchConversationEntity>();
    public DbSet<SinchMessageEntity> SinchMessages => Set<SinchMessageEntity>();
    public DbSet<SinchTemplateEntity> SinchTemplates => Set<SinchTemplateEntity>();
    public DbSet<SinchContactEntity> SinchContacts => Set<SinchContactEntity>();
    public DbSet<AppNotificationEntity> AppNotifications => Set<AppNotificationEntity>();

    /// <summary>
    /// The model snapshot is kept empty, so EF Core would see pending model changes on every
    /// Migrate(); the migrations are the schema, and that warning is switched off.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));

    /// <summary>
    /// Without these keys, entities lacking an Id property would have no primary key and the model
    /// would fail to build.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Junction and link tables: one row per pair, no foreign keys, because the sync writes
        // ids of rows that may not be stored locally yet.
        modelBuilder.Entity<FolderPresentationCrossRef>().HasKey(e => new { e.FolderId, e.PresentationId });
        // A composite key means a second row for the same pair is a key conflict, not a duplicate.
        modelBuilder.Entity<PresentationLabelCrossRef>().HasKey(e => new { e.PresentationId, e.LabelId });
        modelBuilder.Entity<PresentationBookmarkEntity>().HasKey(e => new { e.PresentationId, e.UserId });
        modelBuilder.Entity<EmailFragmentTemplateEntity>().HasKey(e => new { e.EmailFragmentId, e.ShareTemplateId });
        modelBuilder.Entity<UserContactEmailListMembershipEntity>().HasKey(e => new { e.UserContactId, e.EmailListId });
        // Keyed by template alone, so each template has at most one recent row.
        modelBuilder.Entity<ShareTemplateRecentEntity>().HasKey(e => e.TemplateId);
        // One sync state row per CRM object name.
        modelBuilder.Entity<CrmSyncStateEntity>().HasKey(e => e.ObjectName);
        // Uuid keys are strings; LocalStorageEntryEntity fills its Uuid with a new Guid when
        // constructed, so a fresh row already has a key.
        modelBuilder.Entity<UserStorageEntryEntity>().HasKey(e => e.Uuid);
        modelBuilder.Entity<LocalStorageEntryEntity>().HasKey(e => e.Uuid);

        // The only table given an explicit name instead of the DbSet name.
        modelBuilder.Entity<EmailListEntity>(b =>
        {
            b.ToTable("email_lists");
            // A display-only property, so it gets no column.
            b.Ignore(e => e.NameAndSubscriberCount);
        });

        // The two navigations in the entities: files belong to their presentation and attendees
        // to their event, and go with them.
        modelBuilder.Entity<PresentationFileEntity>()
            .HasOne(f => f.Presentation).WithMany(p => p.Files)
            .HasForeignKey(f => f.PresentationId).OnDelete(DeleteBehavior.Cascade);
        // WithOne() has no navigation back from the attendee; EF deletes the tracked attendees of
        // a removed event, and a database-level cascade depends on the migrations.
        modelBuilder.Entity<EventEntity>()
            .HasMany(e => e.Attendees).WithOne()
            .HasForeignKey(a => a.EventId).OnDelete(DeleteBehavior.Cascade);
    }
}
