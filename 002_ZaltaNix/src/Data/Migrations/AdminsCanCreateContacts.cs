/*
 * Adds the non-null boolean admins_can_create_contacts to Teams; Down drops it, losing any stored
 * values.
 */
using ZaltaNix.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations;

[DbContext(typeof(ZaltaNixDbContext))]
[Migration("20260809000000_AdminsCanCreateContacts")]
public class AdminsCanCreateContacts : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Stored as SQLite INTEGER; the false default writes 0 into every existing team row.
        migrationBuilder.AddColumn<bool>(name: "admins_can_create_contacts", table: "Teams", type: "INTEGER", nullable: false, defaultValue: false);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(name: "admins_can_create_contacts", table: "Teams");
    }
}
