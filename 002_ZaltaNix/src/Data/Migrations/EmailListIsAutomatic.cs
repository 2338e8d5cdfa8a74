/*
 * Adds an is_automatic flag to email_lists and backfills it by matching list descriptions; Down is
 * empty, so rolling back leaves both the column and its values in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260828120000_EmailListIsAutomatic")]
    public class EmailListIsAutomatic : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every existing row first gets 0; only the UPDATE below turns matching rows to 1.
            migrationBuilder.AddColumn<bool>(name: "is_automatic", table: "email_lists", type: "INTEGER", nullable: false, defaultValue: false);

            // Existing automatic lists carry the server's fixed creation
            // description; match it so already-created lists self-heal.
            migrationBuilder.Sql(
                "UPDATE email_lists\r\nSET is_automatic = 1\r\nWHERE email_list_description = 'This list was created automatically';");
        }

        protected override void Down(MigrationBuilder migrationBuilder) { }
    }
}
