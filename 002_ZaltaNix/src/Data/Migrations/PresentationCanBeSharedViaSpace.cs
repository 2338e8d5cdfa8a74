/*
 * Adds a non-null CanBeSharedViaSpace flag to Presentations; Down removes it with raw ALTER TABLE
 * SQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260817140000_PresentationCanBeSharedViaSpace")]
    public class PresentationCanBeSharedViaSpace : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default writes 0 into every existing presentation, so none has the flag
            // set until code changes it.
            migrationBuilder.AddColumn<bool>(
                name: "CanBeSharedViaSpace",
                table: "Presentations",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards every stored value, so re-applying Up starts all rows at 0 again.
            migrationBuilder.Sql("ALTER TABLE \"Presentations\" DROP COLUMN \"CanBeSharedViaSpace\";");
        }
    }
}
