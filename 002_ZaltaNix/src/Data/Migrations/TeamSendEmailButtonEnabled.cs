/*
 * Adds the non-null send_email_button_enabled flag to Teams; Down is empty, so the column survives
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260819120000_TeamSendEmailButtonEnabled")]
    public class TeamSendEmailButtonEnabled : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Default true writes 1 into every existing team row, so existing teams start with the
            // flag on.
            migrationBuilder.AddColumn<bool>(
                name: "send_email_button_enabled",
                table: "Teams",
                type: "INTEGER",
                nullable: false,
                defaultValue: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder) { }
    }
}
