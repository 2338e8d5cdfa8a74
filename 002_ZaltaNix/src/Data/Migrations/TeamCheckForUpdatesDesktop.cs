/*
 * Adds check_for_updates_desktop to Teams and drops check_for_updates_ios; the empty Down undoes
 * neither change.
 */
using ZaltaNix.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations;

[DbContext(typeof(ZaltaNixDbContext))]
[Migration("20260810020000_TeamCheckForUpdatesDesktop")]
public class TeamCheckForUpdatesDesktop : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Default true gives every existing team 1.
        migrationBuilder.AddColumn<bool>(
            name: "check_for_updates_desktop",
            table: "Teams",
            type: "INTEGER",
            nullable: false,
            defaultValue: true);

        // Fails if check_for_updates_ios does not exist, which aborts this migration.
        migrationBuilder.Sql("ALTER TABLE \"Teams\" DROP COLUMN \"check_for_updates_ios\";");
    }

    protected override void Down(MigrationBuilder migrationBuilder) { }
}
