/*
 * Builds the whole local SQLite schema in one EF Core migration. Up creates every table with its
 * columns, nullability and primary key. It then adds the only two foreign keys, both cascading
 * (Attendees to Events and PresentationFiles to Presentations), with an index on each child
 * column. Last, it issues raw SQL for four FTS5 full-text tables and the triggers that feed two of
 * them. Down reverses this: it removes the full-text objects first, while Presentations and
 * UserContacts still exist, and then drops every table Up created.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260726000000_FullSchema")]
    public partial class FullSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Notification rows are keyed by a TEXT Id that SQLite never generates, so each insert
            // must bring its own unique, non-null value, and a second row with the same Id fails
            // the primary key. PresentationId and PresentationName are nullable and not linked to
            // Presentations by any foreign key, so a notification can name a presentation that no
            // longer exists. IsRead is a required INTEGER holding 0 or 1 for the bool.
            // CreatedAtUtc is a required DateTime that the SQLite provider writes as a TEXT
            // string.
            migrationBuilder.CreateTable(
                name: "AppNotifications",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Body = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: true),
                    PresentationName = table.Column<string>(type: "TEXT", nullable: true),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppNotifications", x => x.Id);
                });

            // The Sqlite:Autoincrement annotation turns Id into INTEGER PRIMARY KEY AUTOINCREMENT.
            // New ids come from the sqlite_sequence table and are never reused: with rows 1, 2 and
            // 3, deleting 3 and inserting again yields 4, not 3. Locale, Value and Position have
            // no unique constraint or index, so the same value can be stored twice for one locale.
            // Any ordering by Position has to be asked for in the query.
            migrationBuilder.CreateTable(
                name: "ContactSalutations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Locale = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ContactSalutations", x => x.Id);
                });

            // Every column except Id and the six Is flags is nullable, so an address arriving with
            // only some fields filled can be stored as it is. AccountId is plain TEXT with no
            // foreign key. The database therefore neither checks it against any other table nor
            // removes addresses when an account row goes. UpdatedAt is a nullable DateTime held as
            // TEXT. Rows without it come first in an ascending ORDER BY, because SQLite sorts NULL
            // before any value.
            migrationBuilder.CreateTable(
                name: "CrmAddresses",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    AccountId = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    Full = table.Column<string>(type: "TEXT", nullable: true),
                    Slug = table.Column<string>(type: "TEXT", nullable: true),
                    Line1 = table.Column<string>(type: "TEXT", nullable: true),
                    Line2 = table.Column<string>(type: "TEXT", nullable: true),
                    City = table.Column<string>(type: "TEXT", nullable: true),
                    State = table.Column<string>(type: "TEXT", nullable: true),
                    ZipCode = table.Column<string>(type: "TEXT", nullable: true),
                    Country = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Phone2 = table.Column<string>(type: "TEXT", nullable: true),
                    Fax = table.Column<string>(type: "TEXT", nullable: true),
                    Fax2 = table.Column<string>(type: "TEXT", nullable: true),
                    IsBilling = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBusiness = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsHome = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsInactive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsMailing = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPrimary = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CrmAddresses", x => x.Id);
                });

            // The object name itself is the primary key, so each name has at most one row.
            // Recording a second mark for a name that already has one must update or upsert,
            // because a plain insert fails the key. SyncedAt is a required 64-bit INTEGER rather
            // than a DateTime stored as TEXT, so comparisons and MAX() on it are numeric: 900
            // sorts below 1000, whereas the text "900" would sort above "1000".
            migrationBuilder.CreateTable(
                name: "CrmSyncState",
                columns: table => new
                {
                    ObjectName = table.Column<string>(type: "TEXT", nullable: false),
                    SyncedAt = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A TEXT primary key on a rowid table is backed by an automatic unique index
                    // in SQLite, so looking a row up by ObjectName needs no further index.
                    table.PrimaryKey("PK_CrmSyncState", x => x.ObjectName);
                });

            // Ids here come from outside, since the TEXT key is never generated locally. Apart
            // from Id, only IsActive is required; names, email, profile and role columns may all
            // be null. The profile and role ids are stored next to their names, with no lookup
            // table behind them. A name changed elsewhere therefore stays stale in these rows
            // until the row is rewritten.
            migrationBuilder.CreateTable(
                name: "CrmUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Slug = table.Column<string>(type: "TEXT", nullable: true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Username = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    CompanyName = table.Column<string>(type: "TEXT", nullable: true),
                    ProfileId = table.Column<string>(type: "TEXT", nullable: true),
                    ProfileName = table.Column<string>(type: "TEXT", nullable: true),
                    RoleId = table.Column<string>(type: "TEXT", nullable: true),
                    RoleName = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CrmUsers", x => x.Id);
                });

            // Links a customer key to a session key by value only. Both are required TEXT columns,
            // but neither has a foreign key to Customers or DeviceSessions, and the pair has no
            // unique constraint. The same customer and session can therefore be recorded more than
            // once, and only the autoincrement Id tells those rows apart.
            migrationBuilder.CreateTable(
                name: "CustomerDeviceSessions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerId = table.Column<string>(type: "TEXT", nullable: false),
                    SessionId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomerDeviceSessions", x => x.Id);
                });

            // Customer rows use a TEXT Id supplied by the caller. FTS5 external content maps rows
            // by an integer rowid, which is why the full-text table for customers near the end of
            // Up cannot point back at this table directly. Id, ObjectId, Object, Name and Slug are
            // NOT NULL, so SQLite rejects an insert with null in any of them. IsFavorite,
            // IsCurrent and IsFake are required flags. Nothing in the schema limits IsCurrent to a
            // single row.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ObjectId = table.Column<string>(type: "TEXT", nullable: false),
                    Object = table.Column<string>(type: "TEXT", nullable: false),
                    IsPersonAccount = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    Salutation = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    RelatedObjectId = table.Column<string>(type: "TEXT", nullable: true),
                    RelatedObjectName = table.Column<string>(type: "TEXT", nullable: true),
                    Designation = table.Column<string>(type: "TEXT", nullable: true),
                    Specialty = table.Column<string>(type: "TEXT", nullable: true),
                    RecordTypeId = table.Column<string>(type: "TEXT", nullable: true),
                    RecordTypeName = table.Column<string>(type: "TEXT", nullable: true),
                    IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCurrent = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastUsedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsFake = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                });

            // Each event has its own TEXT Id and a required SessionId. SessionId has no foreign
            // key to DeviceSessions, so events can be written without a matching session row and
            // stay after it is deleted. EventAt is a DateTime stored as TEXT, while EventAtMs,
            // DurationMs and SessionDurationMs are required 64-bit integers. Subtracting times in
            // SQL is therefore straightforward only on the integer columns. StatusCode is
            // required, so a caller with no code must still write a number.
            migrationBuilder.CreateTable(
                name: "DeviceEvents",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    SessionId = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    Action = table.Column<string>(type: "TEXT", nullable: false),
                    Method = table.Column<string>(type: "TEXT", nullable: false),
                    Uri = table.Column<string>(type: "TEXT", nullable: true),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EventAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StatusCode = table.Column<int>(type: "INTEGER", nullable: false),
                    FilePath = table.Column<string>(type: "TEXT", nullable: true),
                    EventAtMs = table.Column<long>(type: "INTEGER", nullable: false),
                    DurationMs = table.Column<long>(type: "INTEGER", nullable: false),
                    SessionDurationMs = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceEvents", x => x.Id);
                });

            // Session rows are keyed by a TEXT Id. related_object and related_object_id keep
            // snake_case names in the database, so raw SQL must spell them that way even though
            // the other columns here are PascalCase. Current is a required flag, and no constraint
            // limits it to one row. Data and Customers are free TEXT with no structure enforced.
            // StartedAt, EndedAt and Timestamp may be null, while DurationMs must always hold a
            // number.
            migrationBuilder.CreateTable(
                name: "DeviceSessions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: true),
                    Current = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EndedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DurationMs = table.Column<long>(type: "INTEGER", nullable: false),
                    related_object = table.Column<string>(type: "TEXT", nullable: true),
                    related_object_id = table.Column<string>(type: "TEXT", nullable: true),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    Customers = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceSessions", x => x.Id);
                });

            // This table is named email_lists, lower case with underscores, and EF Core mappings
            // and raw SQL must use that exact name. TeamId and UserId are required integers with
            // no foreign key to Teams or Users. SubscriberCount is a stored number that no trigger
            // or other table keeps up to date, so it changes only when written. The description is
            // stored in a column named email_list_description rather than Description.
            migrationBuilder.CreateTable(
                name: "email_lists",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    email_list_description = table.Column<string>(type: "TEXT", nullable: true),
                    SubscriberCount = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_email_lists", x => x.Id);
                });

            // Fragments carry IsActive and IsInactive, plus IsExpired and a nullable ExpiresAt.
            // The schema checks no relation between these, so each is written independently and
            // none is derived from ExpiresAt. Content is required, while DisplayName, AssetId and
            // VaultDocJson may be null. Links to share templates live in EmailFragmentTemplates
            // and match this Id by value only.
            migrationBuilder.CreateTable(
                name: "EmailFragments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    DisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    Content = table.Column<string>(type: "TEXT", nullable: false),
                    AssetId = table.Column<string>(type: "TEXT", nullable: true),
                    VaultDocJson = table.Column<string>(type: "TEXT", nullable: true),
                    IsInactive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsExpired = table.Column<bool>(type: "INTEGER", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmailFragments", x => x.Id);
                });

            // A link table with no surrogate key: the pair (EmailFragmentId, ShareTemplateId) is
            // the primary key. Fragment 4 can be linked to templates 1 and 2 once each, and a
            // second insert of (4, 1) fails. Neither column references its table, so removing a
            // fragment or a template leaves its link rows in place until they are deleted
            // explicitly.
            migrationBuilder.CreateTable(
                name: "EmailFragmentTemplates",
                columns: table => new
                {
                    EmailFragmentId = table.Column<int>(type: "INTEGER", nullable: false),
                    ShareTemplateId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // SQLite backs this composite key with a unique index whose leading column is
                    // EmailFragmentId. Lookups by fragment id can use that index; lookups by
                    // ShareTemplateId alone cannot.
                    table.PrimaryKey("PK_EmailFragmentTemplates", x => new { x.EmailFragmentId, x.ShareTemplateId });
                });

            // EventId is required but, unlike Attendees.EventId, has no foreign key. Deleting an
            // Event therefore leaves its forms in place instead of cascading. Fields is required
            // TEXT whose contents the database stores without parsing.
            migrationBuilder.CreateTable(
                name: "EventForms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    EventId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Fields = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EventForms", x => x.Id);
                });

            // Events is the principal table for the Attendees foreign key created near the end of
            // Up. Its Id is INTEGER PRIMARY KEY AUTOINCREMENT, so an event id is never reissued
            // after deletion. Status, Name, Slug, CreatedAt, UpdatedAt, TeamId and AttendeeCount
            // are required. AttendeeCount is stored, not counted from Attendees. OwnerId, FormId
            // and ShareTemplateId are nullable integers without foreign keys.
            migrationBuilder.CreateTable(
                name: "Events",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: true),
                    EventType = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    CrmCampaignId = table.Column<string>(type: "TEXT", nullable: true),
                    Website = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    StartAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EndAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Timezone = table.Column<string>(type: "TEXT", nullable: true),
                    Provider = table.Column<string>(type: "TEXT", nullable: true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    OwnerId = table.Column<int>(type: "INTEGER", nullable: true),
                    FormId = table.Column<int>(type: "INTEGER", nullable: true),
                    ShareTemplateId = table.Column<int>(type: "INTEGER", nullable: true),
                    CrmObjectType = table.Column<string>(type: "TEXT", nullable: true),
                    CrmObjectId = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    AttendeeCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Attendees.EventId refers to this key, so the Id values here are what the
                    // cascade delete matches on.
                    table.PrimaryKey("PK_Events", x => x.Id);
                });

            // A many-to-many link between folders and presentations. A presentation may sit in
            // several folders and a folder may hold many presentations, but the composite key
            // allows each pairing only once: (3, 9) and (5, 9) can both exist, a second (3, 9)
            // cannot. Neither column has a foreign key, so these rows are not removed when a
            // folder or presentation is deleted.
            migrationBuilder.CreateTable(
                name: "FolderPresentations",
                columns: table => new
                {
                    FolderId = table.Column<int>(type: "INTEGER", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The unique index behind this key leads with FolderId, so listing one
                    // folder's presentations can use it, while finding the folders of one
                    // presentation cannot.
                    table.PrimaryKey("PK_FolderPresentations", x => new { x.FolderId, x.PresentationId });
                });

            // Folders refer to a parent through the nullable ParentId. No foreign key or check
            // guards it, so a ParentId naming a folder that does not exist is accepted. Lft and
            // Rgt are required integers, and no index or constraint relates them to ParentId.
            // Description is required, so a folder without one must store an empty string rather
            // than null.
            migrationBuilder.CreateTable(
                name: "Folders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    ImageUri = table.Column<string>(type: "TEXT", nullable: true),
                    ParentId = table.Column<int>(type: "INTEGER", nullable: true),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    Lft = table.Column<int>(type: "INTEGER", nullable: false),
                    Rgt = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Folders", x => x.Id);
                });

            // FormId, EventId and AttendeeId are all required, and AttendeeId is TEXT to match the
            // type of Attendees.Id. None of them has a foreign key. Deleting event 5 cascades to
            // its Attendees rows but leaves every FormResponses row with EventId 5 in place.
            // Responses is required TEXT that the database does not parse.
            migrationBuilder.CreateTable(
                name: "FormResponses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FormId = table.Column<int>(type: "INTEGER", nullable: false),
                    EventId = table.Column<int>(type: "INTEGER", nullable: false),
                    AttendeeId = table.Column<string>(type: "TEXT", nullable: false),
                    Responses = table.Column<string>(type: "TEXT", nullable: false),
                    SubmittedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FormResponses", x => x.Id);
                });

            // Labels have a nullable TeamId and a required Color string. Presentations link to
            // them only through PresentationLabels, by value and with no foreign key.
            migrationBuilder.CreateTable(
                name: "Labels",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: true),
                    Color = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Labels", x => x.Id);
                });

            // The key is the caller-supplied Uuid, not (PresentationId, Key), so the schema lets
            // one user and presentation hold two entries with the same Key. Keeping keys unique is
            // left to the code that writes them. CreatedAt and UpdatedAt are 64-bit integers here
            // rather than TEXT DateTime columns, so they compare numerically. Value is the only
            // nullable column.
            migrationBuilder.CreateTable(
                name: "LocalStorageEntries",
                columns: table => new
                {
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedAt = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // A TEXT primary key cannot be generated by SQLite, so an insert without a
                    // Uuid fails the NOT NULL rule, and a repeated Uuid fails uniqueness.
                    table.PrimaryKey("PK_LocalStorageEntries", x => x.Uuid);
                });

            // Log rows use an autoincrement Id as key. Uuid is required but has no unique index,
            // so writing the same entry twice gives two rows. TimestampMs is a required 64-bit
            // integer. MemoryUsageBytes and MemoryAvailableBytes are nullable longs, which can
            // hold byte counts above 2,147,483,647, the largest value of a C# int. IsSynced,
            // SyncError and LastSyncAttemptMs have the same types and nullability as the
            // same-named columns of the two search tables below.
            migrationBuilder.CreateTable(
                name: "LogEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    Level = table.Column<string>(type: "TEXT", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    TimestampMs = table.Column<long>(type: "INTEGER", nullable: false),
                    AppVersion = table.Column<string>(type: "TEXT", nullable: true),
                    OsVersion = table.Column<string>(type: "TEXT", nullable: true),
                    Platform = table.Column<string>(type: "TEXT", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: true),
                    Metadata = table.Column<string>(type: "TEXT", nullable: true),
                    MemoryUsageBytes = table.Column<long>(type: "INTEGER", nullable: true),
                    MemoryAvailableBytes = table.Column<long>(type: "INTEGER", nullable: true),
                    IsSynced = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncError = table.Column<string>(type: "TEXT", nullable: true),
                    LastSyncAttemptMs = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LogEntries", x => x.Id);
                });

            // Email, FirstName and LastName are required, so a subscriber without a name must be
            // stored with empty strings. EmailListId refers to email_lists.Id by value only, and
            // the nullable UserContactId is not checked either. No unique constraint covers
            // (EmailListId, Email), so one address can appear twice in the same list.
            migrationBuilder.CreateTable(
                name: "MailcoachSubscribers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    ContactName = table.Column<string>(type: "TEXT", nullable: true),
                    ContactTitle = table.Column<string>(type: "TEXT", nullable: true),
                    ContactCompanyName = table.Column<string>(type: "TEXT", nullable: true),
                    ContactStatus = table.Column<string>(type: "TEXT", nullable: true),
                    EmailDeliverabilityStatus = table.Column<string>(type: "TEXT", nullable: true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: false),
                    LastName = table.Column<string>(type: "TEXT", nullable: false),
                    EmailListId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserContactId = table.Column<int>(type: "INTEGER", nullable: true),
                    UnsubscribedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    SubscribedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MailcoachSubscribers", x => x.Id);
                });

            // Every column here is lower snake_case, including the key id. SQLite identifiers
            // ignore case, so raw SQL may write Id, but the EF Core mapping must use these names
            // to generate matching SQL. Only expires_at is nullable; the is_* columns are required
            // 0/1 integers, and no constraint relates is_expired to expires_at.
            migrationBuilder.CreateTable(
                name: "OAuthTokens",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    provider = table.Column<string>(type: "TEXT", nullable: false),
                    user_id = table.Column<int>(type: "INTEGER", nullable: false),
                    is_crm = table.Column<bool>(type: "INTEGER", nullable: false),
                    is_salesforce = table.Column<bool>(type: "INTEGER", nullable: false),
                    is_sandbox = table.Column<bool>(type: "INTEGER", nullable: false),
                    is_expired = table.Column<bool>(type: "INTEGER", nullable: false),
                    expires_at = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OAuthTokens", x => x.id);
                });

            // PlaylistId has no foreign key, so pending edits stay when their playlist is deleted.
            // Because AUTOINCREMENT ids only grow, ordering by Id gives the order in which edits
            // were inserted, provided no row is inserted with an explicit Id. Kind and Payload are
            // required TEXT, and CreatedAt is a required DateTime stored as TEXT.
            migrationBuilder.CreateTable(
                name: "PlaylistPendingEdits",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PlaylistId = table.Column<int>(type: "INTEGER", nullable: false),
                    Kind = table.Column<string>(type: "TEXT", nullable: false),
                    Payload = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlaylistPendingEdits", x => x.Id);
                });

            // Unlike FolderPresentations, this join table has its own autoincrement Id instead of
            // a composite key. Presentation 9 can therefore appear in playlist 2 at both
            // OrderColumn 1 and OrderColumn 4. OrderColumn is required but not unique, so two
            // entries at the same position are accepted, and their relative order then depends on
            // the query.
            migrationBuilder.CreateTable(
                name: "PlaylistPresentations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PlaylistId = table.Column<int>(type: "INTEGER", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    OrderColumn = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlaylistPresentations", x => x.Id);
                });

            // Id is always set locally, while ServerId is a separate nullable integer, so the two
            // numberings are independent and can differ for the same playlist. Uuid, Name, Status,
            // TeamId and IsPersonal are required. ReleaseAt and ExpiresAt are nullable DateTimes
            // stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Playlists",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    IsPersonal = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReleaseAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Playlists", x => x.Id);
                });

            // One bookmark per user per presentation: (PresentationId, UserId) is the key, so
            // bookmarking presentation 7 twice as user 3 fails the second insert. CreatedAt is
            // required. The separate Presentations.IsBookmarked flag is not derived from these
            // rows by anything in the schema.
            migrationBuilder.CreateTable(
                name: "PresentationBookmarks",
                columns: table => new
                {
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentationBookmarks", x => new { x.PresentationId, x.UserId });
                });

            // Presentation and label ids form the key, so a label is attached to a given
            // presentation at most once. Neither id is checked against its table.
            migrationBuilder.CreateTable(
                name: "PresentationLabels",
                columns: table => new
                {
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    LabelId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentationLabels", x => new { x.PresentationId, x.LabelId });
                });

            // Presentations is the principal table for PresentationFiles and the external content
            // of presentations_fts. Id is INTEGER PRIMARY KEY, which makes it the SQLite rowid
            // alias, so FTS5 can fetch a content row directly by the rowid it stores.
            // AUTOINCREMENT also stops a deleted Id from being handed to a new presentation. Name
            // and Description are the indexed text, and the triggers below react to changes in
            // them. Code, Locale, Settings, Slug, Status and Type are among the required strings.
            migrationBuilder.CreateTable(
                name: "Presentations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BrandId = table.Column<int>(type: "INTEGER", nullable: true),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    FirstCharacter = table.Column<string>(type: "TEXT", nullable: false),
                    Locale = table.Column<string>(type: "TEXT", nullable: false),
                    LowercaseName = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Settings = table.Column<string>(type: "TEXT", nullable: false),
                    ShowInMainList = table.Column<bool>(type: "INTEGER", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CanBeExported = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanBeSharedViaEmail = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanBeSharedViaLink = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanBeSharedViaText = table.Column<bool>(type: "INTEGER", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: true),
                    ThumbnailHash = table.Column<string>(type: "TEXT", nullable: true),
                    ThumbnailUrl = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    OwnerId = table.Column<int>(type: "INTEGER", nullable: true),
                    ContentUpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Size = table.Column<long>(type: "INTEGER", nullable: false),
                    HasTranscript = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsInternalUseOnly = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanBeUsedInHaystack = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCerosExperience = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFeatured = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsRateable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPdfForm = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPrivate = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsIspring = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSlideDeck = table.Column<bool>(type: "INTEGER", nullable: false),
                    CommentCount = table.Column<int>(type: "INTEGER", nullable: false),
                    NumPages = table.Column<int>(type: "INTEGER", nullable: false),
                    SubscriberCount = table.Column<int>(type: "INTEGER", nullable: false),
                    FilesHash = table.Column<string>(type: "TEXT", nullable: true),
                    RemoteFilesHash = table.Column<string>(type: "TEXT", nullable: true),
                    SendActivityToCrm = table.Column<bool>(type: "INTEGER", nullable: false),
                    CanBePrintedByUser = table.Column<bool>(type: "INTEGER", nullable: false),
                    ExternalUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    ShareTemplateId = table.Column<int>(type: "INTEGER", nullable: true),
                    IsBookmarked = table.Column<bool>(type: "INTEGER", nullable: false),
                    Installed = table.Column<bool>(type: "INTEGER", nullable: false),
                    RecentlyUpdated = table.Column<bool>(type: "INTEGER", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    marked_as_new_until = table.Column<DateTime>(type: "TEXT", nullable: true),
                    open_instructions = table.Column<string>(type: "TEXT", nullable: true),
                    open_instructions_frequency = table.Column<string>(type: "TEXT", nullable: true),
                    MainPath = table.Column<string>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The FTS triggers and content_rowid='Id' depend on this key staying an
                    // integer rowid alias; a TEXT or composite key here would not give FTS5 a
                    // rowid to use.
                    table.PrimaryKey("PK_Presentations", x => x.Id);
                });

            // Each search has an autoincrement Id and a required Uuid.
            // PresentationSearchOpensLocal.SearchEventUuid can name that Uuid, but only by value,
            // and it may be null. QueryRaw and Source are required, and QueryNormalized is
            // optional. HitCount and ReturnedCount are stored independently, and nothing checks
            // that ReturnedCount stays within HitCount. PageLimit, PageOffset and ProcessingTimeMs
            // are nullable, so searches without paging leave them empty.
            migrationBuilder.CreateTable(
                name: "PresentationSearchEventsLocal",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    QueriedAtMs = table.Column<long>(type: "INTEGER", nullable: false),
                    QueryRaw = table.Column<string>(type: "TEXT", nullable: false),
                    QueryNormalized = table.Column<string>(type: "TEXT", nullable: true),
                    HitCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ReturnedCount = table.Column<int>(type: "INTEGER", nullable: false),
                    PageLimit = table.Column<int>(type: "INTEGER", nullable: true),
                    PageOffset = table.Column<int>(type: "INTEGER", nullable: true),
                    Sort = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    ProcessingTimeMs = table.Column<int>(type: "INTEGER", nullable: true),
                    ResultPresentationIds = table.Column<string>(type: "TEXT", nullable: true),
                    IsSynced = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncError = table.Column<string>(type: "TEXT", nullable: true),
                    LastSyncAttemptMs = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentationSearchEventsLocal", x => x.Id);
                });

            // Opens record a required PresentationId and ClickedAtMs, with optional ResultRank,
            // QueryRaw and SearchEventUuid. No foreign key links an open to a search or a
            // presentation, so deleting either leaves the open row as it was.
            migrationBuilder.CreateTable(
                name: "PresentationSearchOpensLocal",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    SearchEventUuid = table.Column<string>(type: "TEXT", nullable: true),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    QueryRaw = table.Column<string>(type: "TEXT", nullable: true),
                    ClickedAtMs = table.Column<long>(type: "INTEGER", nullable: false),
                    ResultRank = table.Column<int>(type: "INTEGER", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: false),
                    IsSynced = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncError = table.Column<string>(type: "TEXT", nullable: true),
                    LastSyncAttemptMs = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentationSearchOpensLocal", x => x.Id);
                });

            // Products keep the presentations they cover in PresentationIdsJson, a required TEXT
            // column, not in a join table. The database cannot check those ids or find products by
            // presentation without reading the text. ExternalId, Name, Slug and Status are
            // required, and TeamId may be null.
            migrationBuilder.CreateTable(
                name: "Products",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsExternal = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsEditable = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    PresentationIdsJson = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Products", x => x.Id);
                });

            // Scanned contacts require TeamId, UserId and ResponseJson; every descriptive field,
            // including MatchStatus and Status, may be null. A scan stored before it has been
            // matched or described therefore still satisfies the schema.
            migrationBuilder.CreateTable(
                name: "ScannedContacts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    ScannedByName = table.Column<string>(type: "TEXT", nullable: true),
                    DisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    CompanyName = table.Column<string>(type: "TEXT", nullable: true),
                    JobTitle = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    MatchStatus = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ResponseJson = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScannedContacts", x => x.Id);
                });

            // Custom tags belong to a template through TemplateId, with no foreign key, and are
            // ordered by Position, which is not unique. OptionsJson and SettingsJson are required,
            // so a tag with no options must still store some text. The Is* and HasOptions flags
            // are independent required booleans, and no rule stops two of them being set at once.
            migrationBuilder.CreateTable(
                name: "ShareTemplateCustomTags",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TemplateId = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    Slug = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    TagName = table.Column<string>(type: "TEXT", nullable: false),
                    IsRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    TagType = table.Column<string>(type: "TEXT", nullable: false),
                    IsCrmQuery = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsList = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsHtml = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsText = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDate = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsTime = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasOptions = table.Column<bool>(type: "INTEGER", nullable: false),
                    Instructions = table.Column<string>(type: "TEXT", nullable: true),
                    OptionsJson = table.Column<string>(type: "TEXT", nullable: false),
                    SettingsJson = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShareTemplateCustomTags", x => x.Id);
                });

            // TemplateId is the key itself, so a template appears in this list at most once. An
            // explicit TemplateId is stored as given; AUTOINCREMENT only supplies a value when
            // none is written. Position is required and has no uniqueness rule.
            migrationBuilder.CreateTable(
                name: "ShareTemplateRecent",
                columns: table => new
                {
                    TemplateId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Position = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShareTemplateRecent", x => x.TemplateId);
                });

            // CcRecipientsJson and BccRecipientsJson are required, so a template without copy
            // recipients must still store a value. SubjectLinesCount is stored, and nothing
            // derives it from ShareTemplateSubjectLines. MinEmailFragments and MaxEmailFragments
            // are required integers, and no check ties one to the other. Name, Subject, HtmlBody
            // and TextBody are required; HtmlHead and Instructions may be null.
            migrationBuilder.CreateTable(
                name: "ShareTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    IsApp = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Subject = table.Column<string>(type: "TEXT", nullable: false),
                    HtmlBody = table.Column<string>(type: "TEXT", nullable: false),
                    TextBody = table.Column<string>(type: "TEXT", nullable: false),
                    CanBeSelected = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsEditable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSubjectEditable = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsFeatured = table.Column<bool>(type: "INTEGER", nullable: false),
                    BrandName = table.Column<string>(type: "TEXT", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Instructions = table.Column<string>(type: "TEXT", nullable: true),
                    CcRecipientsJson = table.Column<string>(type: "TEXT", nullable: false),
                    BccRecipientsJson = table.Column<string>(type: "TEXT", nullable: false),
                    SubjectLinesCount = table.Column<int>(type: "INTEGER", nullable: false),
                    IsCustomMessageAllowed = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCustomMessageRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasShareLinkTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasSharedLinksTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasCustomTags = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasCustomMessageTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasEmailFragmentTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasEmailFragmentsTag = table.Column<bool>(type: "INTEGER", nullable: false),
                    MinEmailFragments = table.Column<int>(type: "INTEGER", nullable: false),
                    MaxEmailFragments = table.Column<int>(type: "INTEGER", nullable: false),
                    HtmlHead = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShareTemplates", x => x.Id);
                });

            // Subject lines belong to a template through TemplateId and are ordered by Position.
            // Neither is unique or checked, so two lines at position 0 for template 3 are both
            // accepted.
            migrationBuilder.CreateTable(
                name: "ShareTemplateSubjectLines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TemplateId = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    Subject = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShareTemplateSubjectLines", x => x.Id);
                });

            // The smallest table in the schema: an autoincrement Id and a required Name, with no
            // other columns.
            migrationBuilder.CreateTable(
                name: "SinchContacts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SinchContacts", x => x.Id);
                });

            // UnreadCount and IsRead are stored separately, and nothing in the schema keeps them
            // consistent. LastMessageContent and LastMessageAt are copies that no trigger
            // refreshes from the message table. The two contact id columns are nullable integers
            // without foreign keys. ContactName, ContactPhone, ContactInitials and Status are
            // required.
            migrationBuilder.CreateTable(
                name: "SinchConversations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ContactName = table.Column<string>(type: "TEXT", nullable: false),
                    ContactPhone = table.Column<string>(type: "TEXT", nullable: false),
                    ContactInitials = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    UnreadCount = table.Column<int>(type: "INTEGER", nullable: false),
                    LastMessageContent = table.Column<string>(type: "TEXT", nullable: true),
                    LastMessageAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    SinchContactId = table.Column<int>(type: "INTEGER", nullable: true),
                    UserContactId = table.Column<int>(type: "INTEGER", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SinchConversations", x => x.Id);
                });

            // Messages take a TEXT Id supplied by the caller. They point at a conversation through
            // the required integer ConversationId, which has no foreign key, so deleting a
            // conversation leaves its messages behind. Text, Sender and SentAt are required, and
            // SentAt is a DateTime stored as TEXT.
            migrationBuilder.CreateTable(
                name: "SinchMessages",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ConversationId = table.Column<int>(type: "INTEGER", nullable: false),
                    Text = table.Column<string>(type: "TEXT", nullable: false),
                    Sender = table.Column<string>(type: "TEXT", nullable: false),
                    IsFromMe = table.Column<bool>(type: "INTEGER", nullable: false),
                    SentAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SinchMessages", x => x.Id);
                });

            // Message templates require Name and Content. IsActive and HasSharedLinkTag are
            // required flags that the database never derives from Content.
            migrationBuilder.CreateTable(
                name: "SinchTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Content = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasSharedLinkTag = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SinchTemplates", x => x.Id);
                });

            // Every column in Teams is lower snake_case, including the key id, so raw SQL must use
            // names such as crm_provider and member_folders exactly as written. Almost all columns
            // are required 0/1 flags with no database default, so a raw INSERT that omits one
            // fails its NOT NULL rule. check_for_updates_ios is the exception: an insert that
            // leaves it out stores 1. prompt_for_customer_timeout is the only integer setting.
            // crm_name and support_instructions are among the few nullable text columns.
            migrationBuilder.CreateTable(
                name: "Teams",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    is_active = table.Column<bool>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: false),
                    slug = table.Column<string>(type: "TEXT", nullable: false),
                    crm_name = table.Column<string>(type: "TEXT", nullable: true),
                    crm_provider = table.Column<string>(type: "TEXT", nullable: false),
                    crm_provider_name = table.Column<string>(type: "TEXT", nullable: false),
                    calendar_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    content_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    crm_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    events_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    forms_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    member_folders = table.Column<bool>(type: "INTEGER", nullable: false),
                    messages_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    scanner_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    scanned_contacts_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    sending_emails_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    members_can_send_emails = table.Column<bool>(type: "INTEGER", nullable: false),
                    schedule_emails_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    campaigns_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    engagement_score_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    email_fragments_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    push_notifications_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    is_support_custom = table.Column<bool>(type: "INTEGER", nullable: false),
                    support_instructions = table.Column<string>(type: "TEXT", nullable: true),
                    show_crm_button_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_user_contacts_button_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_search_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    playlists_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    presentation_annotations_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    powerpoint_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    excel_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    word_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    quickshare_app_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    quickshare_link_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_customer_button_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    prompt_for_customer_before_session = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_open_presentation_button_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_scanner_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    sender_qr_code_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_feedback_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    show_calendar_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    members_can_create_contacts = table.Column<bool>(type: "INTEGER", nullable: false),
                    haystack_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_address_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_us_state_required = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_company_name_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_external_id_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_lead_source_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_level_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_mdm_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_medical_fields_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_segment_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_territory_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_tier_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_type_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    user_contact_role_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    sharing_notifications_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    sharing_reminders_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    prompt_for_customer_timeout = table.Column<int>(type: "INTEGER", nullable: false),
                    sync_crm_automatically_in_app = table.Column<bool>(type: "INTEGER", nullable: false),
                    check_for_updates_ios = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    bookmarks_enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    haystack_disclaimer = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Teams", x => x.id);
                });

            // One row per contact per list: (UserContactId, EmailListId) is the key, so contact 8
            // can be in lists 1 and 2, but a second row for (8, 1) fails. SubscriberId,
            // SubscriberCount and ListName are copies that the database never checks against the
            // list or subscriber tables. SyncedAt is a required DateTime stored as TEXT.
            migrationBuilder.CreateTable(
                name: "UserContactEmailListMemberships",
                columns: table => new
                {
                    UserContactId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmailListId = table.Column<int>(type: "INTEGER", nullable: false),
                    SubscriberId = table.Column<int>(type: "INTEGER", nullable: false),
                    SubscriberCount = table.Column<int>(type: "INTEGER", nullable: false),
                    ListName = table.Column<string>(type: "TEXT", nullable: false),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The unique index behind this key leads with UserContactId, so fetching one
                    // contact's memberships uses it, while a query by EmailListId alone does not.
                    table.PrimaryKey("PK_UserContactEmailListMemberships", x => new { x.UserContactId, x.EmailListId });
                });

            // UserContacts is the external content of user_contacts_fts. FTS5 reads Name, Email
            // and company from this table by those exact column names, so renaming company (or
            // Name or Email) would break both the triggers and full-text lookups below. Id is the
            // INTEGER PRIMARY KEY used as the fts rowid. Uuid, Status, GreetingType and Source are
            // the only required text columns, and CanBeDeleted is a required flag. city, state,
            // contact_role and last_contacted_date also keep lower-case names in the database.
            migrationBuilder.CreateTable(
                name: "UserContacts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Greeting = table.Column<string>(type: "TEXT", nullable: true),
                    Salutation = table.Column<string>(type: "TEXT", nullable: true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    Suffix = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Designation = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Slug = table.Column<string>(type: "TEXT", nullable: true),
                    Initials = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    company = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    MobilePhone = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    CrmProvider = table.Column<string>(type: "TEXT", nullable: true),
                    CrmObject = table.Column<string>(type: "TEXT", nullable: true),
                    CrmObjectId = table.Column<string>(type: "TEXT", nullable: true),
                    Specialty = table.Column<string>(type: "TEXT", nullable: true),
                    Npi = table.Column<string>(type: "TEXT", nullable: true),
                    EmailDeliverabilityStatus = table.Column<string>(type: "TEXT", nullable: true),
                    Level = table.Column<string>(type: "TEXT", nullable: true),
                    Tier = table.Column<string>(type: "TEXT", nullable: true),
                    Segment = table.Column<string>(type: "TEXT", nullable: true),
                    LeadSource = table.Column<string>(type: "TEXT", nullable: true),
                    Territory = table.Column<string>(type: "TEXT", nullable: true),
                    ContactType = table.Column<string>(type: "TEXT", nullable: true),
                    contact_role = table.Column<string>(type: "TEXT", nullable: true),
                    Industry = table.Column<string>(type: "TEXT", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    LinkedinUrl = table.Column<string>(type: "TEXT", nullable: true),
                    ExternalId = table.Column<string>(type: "TEXT", nullable: true),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    last_contacted_date = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CanBeDeleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    Address1 = table.Column<string>(type: "TEXT", nullable: true),
                    Address2 = table.Column<string>(type: "TEXT", nullable: true),
                    city = table.Column<string>(type: "TEXT", nullable: true),
                    state = table.Column<string>(type: "TEXT", nullable: true),
                    PostalCode = table.Column<string>(type: "TEXT", nullable: true),
                    Country = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    SyncedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    GreetingType = table.Column<string>(type: "TEXT", nullable: false),
                    Source = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserContacts", x => x.Id);
                });

            // CreatedAt and UpdatedAt are string columns here, not DateTime, so whatever text the
            // code writes is stored as it is and compared as text. Name and FilterData are
            // required; FilterData's contents are not parsed by the database. TeamId and UserId
            // are required integers with no foreign keys.
            migrationBuilder.CreateTable(
                name: "UserContactSearchFilters",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    FilterData = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<string>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserContactSearchFilters", x => x.Id);
                });

            // PDF bookmarks have an autoincrement Id, so one presentation can hold several
            // bookmarks, even on the same Page. PresentationId, Name, Page and the second text
            // identifier are required. IsPendingSync and IsPendingDelete are independent required
            // flags, so a row can carry both, and its deletion from this table happens only when
            // code removes it.
            migrationBuilder.CreateTable(
                name: "UserPdfBookmarks",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    NutrientIdentifier = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Page = table.Column<int>(type: "INTEGER", nullable: false),
                    IsPendingSync = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsPendingDelete = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserPdfBookmarks", x => x.Id);
                });

            // Email, Name, FirstName, LastName, Country and DefaultGreetingType are required
            // strings, so a user without a country must store an empty value. TeamId is required
            // but not a foreign key to Teams. IsCurrentUser is a required flag with no uniqueness
            // rule, so the schema allows more than one row to carry it. MaxRecordsFromCrm is a
            // required integer.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    Role = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    FirstName = table.Column<string>(type: "TEXT", nullable: false),
                    LastName = table.Column<string>(type: "TEXT", nullable: false),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Timezone = table.Column<string>(type: "TEXT", nullable: true),
                    Locale = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Country = table.Column<string>(type: "TEXT", nullable: false),
                    Region = table.Column<string>(type: "TEXT", nullable: true),
                    District = table.Column<string>(type: "TEXT", nullable: true),
                    Territory = table.Column<string>(type: "TEXT", nullable: true),
                    CrmProvider = table.Column<string>(type: "TEXT", nullable: true),
                    Hmac = table.Column<string>(type: "TEXT", nullable: true),
                    AskForReview = table.Column<bool>(type: "INTEGER", nullable: false),
                    ScannerEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    DefaultGreetingType = table.Column<string>(type: "TEXT", nullable: false),
                    CalendarUrl = table.Column<string>(type: "TEXT", nullable: true),
                    SalesforceProfileId = table.Column<string>(type: "TEXT", nullable: true),
                    SalesforceProfileName = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CurrentTeamRole = table.Column<string>(type: "TEXT", nullable: true),
                    IsEmployee = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsSuperAdmin = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDebugMode = table.Column<bool>(type: "INTEGER", nullable: false),
                    MaxRecordsFromCrm = table.Column<int>(type: "INTEGER", nullable: false),
                    CanUseHaystack = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCurrentUser = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // Entries are keyed by a caller-supplied Uuid. ServerId is required here, unlike
            // Playlists.ServerId, so every row must carry a number for it. PresentationId is
            // nullable, so entries need not belong to a presentation. Name is required and Data
            // optional.
            migrationBuilder.CreateTable(
                name: "UserStorageEntries",
                columns: table => new
                {
                    Uuid = table.Column<string>(type: "TEXT", nullable: false),
                    ServerId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // With the key on Uuid, two entries may share a Name and ServerId; only the
                    // Uuid has to be unique.
                    table.PrimaryKey("PK_UserStorageEntries", x => x.Uuid);
                });

            // Attendees is keyed by a TEXT Id and is one of only two tables here with a foreign
            // key. EventId is required and, with foreign-key enforcement on, must name an existing
            // Events.Id. LocalHash is required while RemoteHash may be null. The names, email,
            // company, title, degree, designation, specialty and note columns correspond to the
            // searchable columns of attendees_fts, which uses its own lower-case names and has no
            // trigger linking it to this table.
            migrationBuilder.CreateTable(
                name: "Attendees",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    HttpStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamId = table.Column<int>(type: "INTEGER", nullable: false),
                    EventId = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<int>(type: "INTEGER", nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: true),
                    Salutation = table.Column<string>(type: "TEXT", nullable: true),
                    FirstName = table.Column<string>(type: "TEXT", nullable: true),
                    LastName = table.Column<string>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Slug = table.Column<string>(type: "TEXT", nullable: true),
                    Degree = table.Column<string>(type: "TEXT", nullable: true),
                    Designation = table.Column<string>(type: "TEXT", nullable: true),
                    Specialty = table.Column<string>(type: "TEXT", nullable: true),
                    Npi = table.Column<string>(type: "TEXT", nullable: true),
                    Industry = table.Column<string>(type: "TEXT", nullable: true),
                    Company = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    MobilePhone = table.Column<string>(type: "TEXT", nullable: true),
                    LinkedinUrl = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    Street1 = table.Column<string>(type: "TEXT", nullable: true),
                    Street2 = table.Column<string>(type: "TEXT", nullable: true),
                    City = table.Column<string>(type: "TEXT", nullable: true),
                    State = table.Column<string>(type: "TEXT", nullable: true),
                    PostalCode = table.Column<string>(type: "TEXT", nullable: true),
                    Country = table.Column<string>(type: "TEXT", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    BadgeId = table.Column<string>(type: "TEXT", nullable: true),
                    CardId = table.Column<string>(type: "TEXT", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    FormResponseId = table.Column<int>(type: "INTEGER", nullable: true),
                    CrmObjectType = table.Column<string>(type: "TEXT", nullable: true),
                    CrmObjectId = table.Column<string>(type: "TEXT", nullable: true),
                    CrmObject = table.Column<string>(type: "TEXT", nullable: true),
                    UserContactId = table.Column<int>(type: "INTEGER", nullable: true),
                    CheckedInById = table.Column<int>(type: "INTEGER", nullable: true),
                    CheckedInAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CheckedOutAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DeclinedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LocalUpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RemoteHash = table.Column<string>(type: "TEXT", nullable: true),
                    LocalHash = table.Column<string>(type: "TEXT", nullable: false),
                    ClearbitId = table.Column<string>(type: "TEXT", nullable: true),
                    ClearbitData = table.Column<string>(type: "TEXT", nullable: true),
                    ClearbitCompanyId = table.Column<string>(type: "TEXT", nullable: true),
                    ClearbitCompanyData = table.Column<string>(type: "TEXT", nullable: true),
                    Data = table.Column<string>(type: "TEXT", nullable: true),
                    MobilelockUrl = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedByUserName = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The TEXT key lets callers insert attendees with ids they already hold; a
                    // duplicate Id fails, while the same person under two ids is accepted.
                    table.PrimaryKey("PK_Attendees", x => x.Id);
                    // With foreign keys enforced, deleting event 5 also deletes every attendee
                    // whose EventId is 5 in the same statement, and inserting an attendee with
                    // EventId 99 when no event 99 exists fails. EventForms and FormResponses also
                    // store event ids but are not part of this cascade.
                    table.ForeignKey(
                        name: "FK_Attendees_Events_EventId",
                        column: x => x.EventId,
                        principalTable: "Events",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each file row belongs to one presentation. PresentationCode is required text stored
            // next to PresentationId and not checked against Presentations.Code. Path, Url,
            // Installed, Size and Status are required, while LocalHash, RemoteHash and MimeType
            // may be null, so a file can be listed before its hashes are known.
            migrationBuilder.CreateTable(
                name: "PresentationFiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PresentationId = table.Column<int>(type: "INTEGER", nullable: false),
                    PresentationCode = table.Column<string>(type: "TEXT", nullable: false),
                    Path = table.Column<string>(type: "TEXT", nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: false),
                    Installed = table.Column<bool>(type: "INTEGER", nullable: false),
                    Size = table.Column<long>(type: "INTEGER", nullable: false),
                    LocalHash = table.Column<string>(type: "TEXT", nullable: true),
                    RemoteHash = table.Column<string>(type: "TEXT", nullable: true),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    MimeType = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentationFiles", x => x.Id);
                    // Deleting presentation 12 removes all of its PresentationFiles rows when
                    // foreign keys are enforced, and a file pointing at a missing presentation
                    // cannot be inserted. Bookmarks, labels, folder links and playlist entries for
                    // that presentation are not removed, because they have no foreign key.
                    table.ForeignKey(
                        name: "FK_PresentationFiles_Presentations_PresentationId",
                        column: x => x.PresentationId,
                        principalTable: "Presentations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign-key columns on its own. Without this index, listing
            // one event's attendees and each cascading delete from Events would scan the whole
            // Attendees table.
            migrationBuilder.CreateIndex(
                name: "IX_Attendees_EventId",
                table: "Attendees",
                column: "EventId");

            // Same reason for files: each delete from Presentations looks up child rows by
            // PresentationId, which this index turns from a full scan into an index search.
            migrationBuilder.CreateIndex(
                name: "IX_PresentationFiles_PresentationId",
                table: "PresentationFiles",
                column: "PresentationId");

            // Full-text search. presentations_fts and user_contacts_fts index their tables as
            // external content (rowid = Id), kept in step by the triggers below and rebuilt with
            // the FTS5 'rebuild' command; attendees_fts and customers_fts hold their own copy of
            // the text and are refilled by the app, with the row's string key unindexed.
            migrationBuilder.Sql("CREATE VIRTUAL TABLE presentations_fts USING fts5(Name, Description, content='Presentations', content_rowid='Id');");
            // After an insert into Presentations, the new Id, Name and Description are added under
            // the same rowid. A presentation inserted with Id 12 and Name 'Q3 Deck' becomes
            // searchable as rowid 12, with tokens q3 and deck, when the insert commits.
            migrationBuilder.Sql("CREATE TRIGGER presentations_fts_ai AFTER INSERT ON Presentations BEGIN INSERT INTO presentations_fts(rowid, Name, Description) VALUES (new.Id, new.Name, new.Description); END;");
            // By the time this trigger runs, the Presentations row is gone, so FTS5 cannot read
            // its old text from the content table. The special 'delete' command is used instead:
            // the first column, named like the table, holds 'delete', followed by the old rowid
            // and old values. Those values must equal what was indexed for exactly those tokens to
            // be removed.
            migrationBuilder.Sql("CREATE TRIGGER presentations_fts_ad AFTER DELETE ON Presentations BEGIN INSERT INTO presentations_fts(presentations_fts, rowid, Name, Description) VALUES ('delete', old.Id, old.Name, old.Description); END;");
            // Only an UPDATE whose SET list names Name or Description fires this; changing Status
            // alone leaves the index alone. Old tokens are deleted before new ones are inserted
            // under the rowid. Renaming Id 12 from 'Q3 Deck' to 'Q4 Deck' removes q3 and deck for
            // rowid 12, then adds q4 and deck, so a MATCH for q3 no longer finds it. If an update
            // also changes Id, the delete uses old.Id and the insert new.Id.
            migrationBuilder.Sql("CREATE TRIGGER presentations_fts_au AFTER UPDATE OF Name, Description ON Presentations BEGIN INSERT INTO presentations_fts(presentations_fts, rowid, Name, Description) VALUES ('delete', old.Id, old.Name, old.Description); INSERT INTO presentations_fts(rowid, Name, Description) VALUES (new.Id, new.Name, new.Description); END;");
            // Same external-content pattern for UserContacts over Name, Email and company. The fts
            // column names must match the UserContacts columns, because FTS5 reads values back
            // from the content table by those names whenever a query selects them.
            migrationBuilder.Sql("CREATE VIRTUAL TABLE user_contacts_fts USING fts5(Name, Email, company, content='UserContacts', content_rowid='Id');");
            // Inserting contact 40 with Name 'Ana Ruiz' and a null company indexes ana and ruiz
            // under rowid 40; the null company adds no tokens.
            migrationBuilder.Sql("CREATE TRIGGER user_contacts_fts_ai AFTER INSERT ON UserContacts BEGIN INSERT INTO user_contacts_fts(rowid, Name, Email, company) VALUES (new.Id, new.Name, new.Email, new.company); END;");
            // Removes a deleted contact's tokens through the 'delete' command with the old values,
            // since UserContacts can no longer supply them once the row is gone.
            migrationBuilder.Sql("CREATE TRIGGER user_contacts_fts_ad AFTER DELETE ON UserContacts BEGIN INSERT INTO user_contacts_fts(user_contacts_fts, rowid, Name, Email, company) VALUES ('delete', old.Id, old.Name, old.Email, old.company); END;");
            migrationBuilder.Sql("CREATE TRIGGER user_contacts_fts_au AFTER UPDATE OF Name, Email, company ON UserContacts BEGIN INSERT INTO user_contacts_fts(user_contacts_fts, rowid, Name, Email, company) VALUES ('delete', old.Id, old.Name, old.Email, old.company); INSERT INTO user_contacts_fts(rowid, Name, Email, company) VALUES (new.Id, new.Name, new.Email, new.company); END;");
            // attendee_id is UNINDEXED: its value is kept and returned with each hit, but MATCH
            // never looks at it, so searching for an id string finds nothing. The ten columns
            // after it are all searchable. A query can be narrowed to one of them with a column
            // filter such as email : smith.
            migrationBuilder.Sql("CREATE VIRTUAL TABLE attendees_fts USING fts5(attendee_id UNINDEXED, name, first_name, last_name, email, company, title, degree, designation, specialty, note);");
            // customer_id is stored with each entry but is not searchable. Only name, specialty,
            // designation and related_object_name are matched. A hit leads back to its customer by
            // comparing customer_id with Customers.Id as text.
            migrationBuilder.Sql("CREATE VIRTUAL TABLE customers_fts USING fts5(customer_id UNINDEXED, name, specialty, designation, related_object_name);");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS on each statement in this group means a missing table or trigger is
            // skipped instead of stopping Down. The DropTable calls further on have no such guard
            // and fail on a table that is not there.
            migrationBuilder.Sql("DROP TABLE IF EXISTS customers_fts;");
            migrationBuilder.Sql("DROP TABLE IF EXISTS attendees_fts;");
            // A trigger left in place after its fts table is gone would make every later write to
            // UserContacts fail with a missing-table error, so the triggers and their table are
            // removed together here.
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_ad;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_au;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_ai;");
            // Dropping an external-content FTS5 table removes only the index. UserContacts and its
            // rows are untouched until the table itself is dropped below.
            migrationBuilder.Sql("DROP TABLE IF EXISTS user_contacts_fts;");
            // The three presentation triggers go before presentations_fts for the same reason as
            // the contact triggers: no trigger may remain that writes into a dropped table.
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_ad;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_au;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_ai;");
            // After this statement no object refers to Presentations or UserContacts, so both can
            // be dropped in any position among the tables below.
            migrationBuilder.Sql("DROP TABLE IF EXISTS presentations_fts;");

            // Tables are dropped roughly in reverse order of creation, with child tables before
            // the tables they depend on. Moving a parent such as Presentations or Events above its
            // children can make the drop fail when foreign keys are enforced.
            // Tables with no foreign keys, created by Up beside those below.
            migrationBuilder.DropTable(name: "AppNotifications");
            // Each DropTable also removes that table's indexes and any triggers defined on it,
            // because SQLite drops them with the table. IX_Attendees_EventId and
            // IX_PresentationFiles_PresentationId therefore need no separate statements.
            migrationBuilder.DropTable(name: "ContactSalutations");
            migrationBuilder.DropTable(name: "CrmAddresses");
            migrationBuilder.DropTable(name: "CrmUsers");
            migrationBuilder.DropTable(name: "email_lists");
            migrationBuilder.DropTable(name: "EmailFragments");
            migrationBuilder.DropTable(name: "EmailFragmentTemplates");
            migrationBuilder.DropTable(name: "MailcoachSubscribers");
            migrationBuilder.DropTable(name: "OAuthTokens");
            migrationBuilder.DropTable(name: "PlaylistPendingEdits");
            // PlaylistPresentations and Playlists have no foreign key between them, so their order
            // among these drops is free; any rows in either are lost with the table.
            migrationBuilder.DropTable(name: "PlaylistPresentations");
            migrationBuilder.DropTable(name: "Playlists");
            migrationBuilder.DropTable(name: "Products");
            migrationBuilder.DropTable(name: "ShareTemplateCustomTags");
            migrationBuilder.DropTable(name: "ShareTemplateRecent");
            migrationBuilder.DropTable(name: "ShareTemplates");
            migrationBuilder.DropTable(name: "ShareTemplateSubjectLines");
            migrationBuilder.DropTable(name: "UserContactEmailListMemberships");
            migrationBuilder.DropTable(name: "UserContactSearchFilters");
            migrationBuilder.DropTable(name: "PresentationSearchOpensLocal");
            migrationBuilder.DropTable(name: "PresentationSearchEventsLocal");
            migrationBuilder.DropTable(name: "ScannedContacts");
            migrationBuilder.DropTable(name: "UserStorageEntries");
            migrationBuilder.DropTable(name: "LocalStorageEntries");
            migrationBuilder.DropTable(name: "UserPdfBookmarks");
            migrationBuilder.DropTable(name: "LogEntries");
            migrationBuilder.DropTable(name: "SinchTemplates");
            migrationBuilder.DropTable(name: "SinchContacts");
            migrationBuilder.DropTable(name: "SinchMessages");
            migrationBuilder.DropTable(name: "SinchConversations");
            migrationBuilder.DropTable(name: "CustomerDeviceSessions");
            // CrmSyncState goes with its rows, so if Up runs again the table starts empty and no
            // previous sync mark survives a Down and Up cycle.
            migrationBuilder.DropTable(name: "CrmSyncState");
            migrationBuilder.DropTable(name: "Customers");
            migrationBuilder.DropTable(name: "FormResponses");
            migrationBuilder.DropTable(name: "EventForms");
            // Attendees, the only child of Events, goes first. With foreign keys on, dropping
            // Events first would make SQLite run an implicit delete of every event row, cascading
            // through Attendees just before that table was dropped anyway.
            migrationBuilder.DropTable(name: "Attendees");
            // Events can be dropped once Attendees is gone, because no other table declares a
            // foreign key to it.
            migrationBuilder.DropTable(name: "Events");
            migrationBuilder.DropTable(name: "PresentationLabels");
            migrationBuilder.DropTable(name: "FolderPresentations");
            migrationBuilder.DropTable(name: "Labels");
            migrationBuilder.DropTable(name: "Folders");
            migrationBuilder.DropTable(name: "PresentationBookmarks");
            // PresentationFiles goes before Presentations for the same reason Attendees went
            // before Events: it is the only table whose foreign key points at Presentations.
            migrationBuilder.DropTable(name: "PresentationFiles");
            // With its files, triggers and fts table already gone, Presentations has nothing left
            // that refers to it.
            migrationBuilder.DropTable(name: "Presentations");
            // UserContacts lost its triggers and user_contacts_fts at the top of Down, so this
            // drop removes only the table and its rows.
            migrationBuilder.DropTable(name: "UserContacts");
            migrationBuilder.DropTable(name: "Users");
            // DeviceSessions and DeviceEvents are related only by SessionId values, not by a
            // foreign key, so either may be dropped first.
            migrationBuilder.DropTable(name: "DeviceSessions");
            migrationBuilder.DropTable(name: "DeviceEvents");
            // Teams is dropped last. No table declares a foreign key to it, so its position is not
            // forced by a constraint.
            migrationBuilder.DropTable(name: "Teams");
        }
    }
}
