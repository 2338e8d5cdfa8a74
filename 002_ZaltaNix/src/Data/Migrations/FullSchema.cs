using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations
{
    /// <inheritdoc />
    public partial class FullSchema : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The full-text search tables and their triggers are removed before any regular table,
            // because the triggers fire on changes to those tables and must not outlive them. IF
            // EXISTS lets this run even when the search tables were never created.
            migrationBuilder.Sql("DROP TABLE IF EXISTS customers_fts;");
            migrationBuilder.Sql("DROP TABLE IF EXISTS attendees_fts;");
            // Each trigger is dropped before its search table, so no trigger is left behind that
            // names a table that no longer exists.
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_ad;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_au;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS user_contacts_fts_ai;");
            migrationBuilder.Sql("DROP TABLE IF EXISTS user_contacts_fts;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_ad;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_au;");
            migrationBuilder.Sql("DROP TRIGGER IF EXISTS presentations_fts_ai;");
            migrationBuilder.Sql("DROP TABLE IF EXISTS presentations_fts;");

            // Tables are dropped roughly in reverse order of creation, with child tables before
            // the tables they depend on. Moving a parent such as Presentations or Events above its
            // children can make the drop fail when foreign keys are enforced.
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
            migrationBuilder.DropTable(name: "CrmSyncState");
            migrationBuilder.DropTable(name: "Customers");
            migrationBuilder.DropTable(name: "FormResponses");
            migrationBuilder.DropTable(name: "EventForms");
            migrationBuilder.DropTable(name: "Attendees");
            migrationBuilder.DropTable(name: "Events");
            migrationBuilder.DropTable(name: "PresentationLabels");
            migrationBuilder.DropTable(name: "FolderPresentations");
            migrationBuilder.DropTable(name: "Labels");
            migrationBuilder.DropTable(name: "Folders");
            migrationBuilder.DropTable(name: "PresentationBookmarks");
            migrationBuilder.DropTable(name: "PresentationFiles");
            migrationBuilder.DropTable(name: "Presentations");
            migrationBuilder.DropTable(name: "UserContacts");
            // Users outlives UserContacts and the other user tables, which come before it.
            migrationBuilder.DropTable(name: "Users");
            migrationBuilder.DropTable(name: "DeviceSessions");
            migrationBuilder.DropTable(name: "DeviceEvents");
            migrationBuilder.DropTable(name: "Teams");
        }
    }
}
