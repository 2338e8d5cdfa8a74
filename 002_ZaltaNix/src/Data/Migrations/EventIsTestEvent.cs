/*
 * Adds an IsTestEvent flag to Events and sets it from each event's type; Down removes the column
 * with raw SQL.
 */
using ZaltaNix.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations;

[DbContext(typeof(ZaltaNixDbContext))]
[Migration("20260814140000_EventIsTestEvent")]
public class EventIsTestEvent : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<bool>(
            name: "IsTestEvent",
            table: "Events",
            type: "INTEGER",
            nullable: false,
            defaultValue: false);

        // lower() makes the match ignore case, so 'Test' and 'TEST' both become 1; a NULL
        // EventType yields NULL and that row keeps 0.
        migrationBuilder.Sql("UPDATE \"Events\" SET \"IsTestEvent\" = 1 WHERE lower(\"EventType\") = 'test';");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("ALTER TABLE \"Events\" DROP COLUMN \"IsTestEvent\";");
    }
}
