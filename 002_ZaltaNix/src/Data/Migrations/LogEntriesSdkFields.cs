/*
 * Adds four nullable columns and a composite index to LogEntries; the empty Down leaves them all
 * in place on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260910120000_LogEntriesSdkFields")]
    public class LogEntriesSdkFields : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows logged before this migration hold NULL in all four new columns.
            migrationBuilder.AddColumn<int>(
                name: "PresentationId",
                table: "LogEntries",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Function",
                table: "LogEntries",
                type: "TEXT",
                nullable: true);

            // Mapped to a CLR int, so the largest duration it can carry is 2,147,483,647 ms, about
            // 24.8 days.
            migrationBuilder.AddColumn<int>(
                name: "DurationMs",
                table: "LogEntries",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "RetryCount",
                table: "LogEntries",
                type: "INTEGER",
                nullable: true);

            // Platform must already exist on LogEntries; as the leading column it lets the index
            // serve filters on Platform alone or on both columns, but not on PresentationId alone.
            migrationBuilder.CreateIndex(
                name: "IX_LogEntries_Platform_PresentationId",
                table: "LogEntries",
                columns: ["Platform", "PresentationId"]);
        }

        protected override void Down(MigrationBuilder migrationBuilder) { }
    }
}
